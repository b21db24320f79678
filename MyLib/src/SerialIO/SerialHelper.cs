using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Threading;
using System.Diagnostics;

namespace MyLib.SerialIO
{
	/// <summary>
	/// Предоставляет методы для работы с COM-портом.
	/// </summary>
	public class SerialHelper : IDisposable
	{
		/// <summary>
		/// Tracks whether Open succeeded; IsOpen also checks the port itself and calls Close when
		/// the port has dropped.
		/// </summary>
		private bool isOpen;
        /// <summary>
        /// Получает признак того, что COM-порт открыт.
        /// </summary>
        public bool IsOpen
		{
			get
			{
				if (!isOpen)
					return false;

				// Starts as true so that any exception from port.IsOpen counts as a closed port
				// and leads to Close.
				bool closed = true;
				try
				{
					closed = !port.IsOpen;
				}
				catch { } // Любое исключение по идее может сигнализировать о
				// невозможности работы COM-порта, следовательно, следует его закрыть.
				if (closed)
					Close();
				return isOpen;
			}
		}

		private SerialPort port;
        /// <summary>
        /// Получает или задает объект COM-порта.
        /// </summary>
        public SerialPort Port
		{
			get { return port; }
			set
			{
                // Setting the same port again does nothing, so an open connection is not closed.
                if (port == value) return; // Если были установленны
				// одинаковые значения - ничего не делаем.
				Close(); // Закроем устройство, если оно было открыто.
				port = value;
				// A port handed in already open is closed, because Open must attach the
				// DataReceived handler and set the threshold before the port is opened.
				if (port != null && port.IsOpen)
				{
					try
					{
						port.Close();
					}
					catch { }
				}
			}
		}

		private AsyncInvoker asyncInvoker;

		private volatile bool waitRecv;
        private volatile bool accumulateRecv;
        /// <summary>
        /// Определяет, следует ли сохранять поступившие пакеты во
        /// внутреннем буфере с целью дальнейшей их фильтрации методами Receive.
        /// Может использоваться для предотвращения потери входящих пакетов из-за особенностей обработки
        /// программой событий Received.
        /// Если false - пакеты будут обработаны методами Receive только поступившие после начала вызова
        /// метода этого семейства. При этом они также анализируются потоком событий Received, если имеются зарегистрированные
        /// обработчики этого события. Значение по умолчанию - false.
        /// </summary>
        public bool AccumulateRecv
        {
            get { return accumulateRecv; }
            set
            {
                if (accumulateRecv == value) return;
                if (!isOpen)
                {
                    accumulateRecv = value;
                    return;
                }
                // Turning accumulation on or off clears the queue, so Receive never sees packets
                // left over from the other mode.
                if (value)
                {
                    lock (recvQueue)
                        recvQueue.Clear();
                    accumulateRecv = true;
                    return;
                }
                accumulateRecv = false;
                lock(recvQueue)
                    recvQueue.Clear();
            }
        }

		EventHandler<ReceivedEventArgs> receivedHandler;
        /// <summary>
        /// Происходит, когда завершен прием пакета.
        /// </summary>
        public event EventHandler<ReceivedEventArgs> Received
		{
			add
			{
				EventHandler<ReceivedEventArgs> received = receivedHandler;
				EventHandler<ReceivedEventArgs> assumed;
				// Lock-free add: if another thread changed receivedHandler in the meantime,
				// CompareExchange returns the new value and the loop combines again against that value.
				do
				{
					assumed = received;
					EventHandler<ReceivedEventArgs> newValue = (EventHandler<ReceivedEventArgs>)Delegate.Combine(assumed, value);
					received = Interlocked.CompareExchange(ref receivedHandler, newValue, assumed);
				}
				while (received != assumed);
			}
			remove
			{
				EventHandler<ReceivedEventArgs> received = receivedHandler;
				EventHandler<ReceivedEventArgs> assumed;
				do
				{
					assumed = received;
					EventHandler<ReceivedEventArgs> newValue = (EventHandler<ReceivedEventArgs>)Delegate.Remove(assumed, value);
					received = Interlocked.CompareExchange(ref receivedHandler, newValue, assumed);
				}
				while (received != assumed);
			}
		}

		/// <summary>
		/// Открывает COM-порт и поток событий Received, при этом использует алгоритмы разбора входных байт.
		/// </summary>
        /// <param name="asyncInvoker">Объект, предоставляющий средства для асинхронного вызова методов.
        /// Если указать null, поток событий Received не будет вызываться.</param>
		/// <param name="parsersToRecv">Коллекция объектов, которые будут использоваться для анализа
		/// входных байт с целью построения объектов <see cref="BinaryPacket"/>.
		/// Если указать null, входные байты не будут разбираться в пакеты.
		/// </param>
		/// <exception cref="InvalidOperationException">COM-порт уже открыт.</exception>
        /// <exception cref="UnauthorizedAccessException">Это исключение может быть выброшено
        /// при попытке доступа к COM-порту, который уже занят. Это исключение может быть выброшено при
        /// любом обращении к COM-порту.</exception>
        /// <exception cref="System.IO.IOException">Указанного COM-порта не существует. Это исключение может быть выброшено при
        /// любом обращении к COM-порту.</exception>
        public void Open(AsyncInvoker asyncInvoker, IEnumerable<BinaryPacketParser> parsersToRecv)
		{
            this.asyncInvoker = asyncInvoker;
            // The parsers are copied into an array, so later changes to the caller's collection do
            // not affect parsing on the port thread.
            this.parsersToRecv = parsersToRecv == null ? new BinaryPacketParser[0] : parsersToRecv.ToArray();
            // sendingEvent is signalled again on reopen, so a send interrupted by Close does not
            // leave later sends waiting forever.
            if (sendingEvent == null)
                sendingEvent = new AutoResetEvent(true);
            else
                sendingEvent.Set();
			// The handler is attached before Open so no bytes arriving right after opening are
			// missed; if Open throws, the handler is removed again so a retry does not attach it
			// twice.
			port.DataReceived += new SerialDataReceivedEventHandler(port_DataReceived);
			try
			{
				port.ReceivedBytesThreshold = 1;
				port.Open();
			}
			catch
			{
				port.DataReceived -= new SerialDataReceivedEventHandler(port_DataReceived);
				throw;
			}
            // isOpen is set only after port.Open succeeds, so a failed Open leaves the object
            // closed.
            isOpen = true;
		}

        /// <summary>
		/// Закрывает COM-порт, если он был открыт. Во всех остальных случаях ничего не делает.
		/// </summary>
		public void Close()
		{
			if (!isOpen)
				return;
			if (port != null)
			{
				try
				{
					port.DataReceived -= new SerialDataReceivedEventHandler(port_DataReceived);
				}
				catch { }
				bool portOpen = true;
				try
				{
					portOpen = port.IsOpen;
				}
				catch { }
				if (portOpen)
				{
					try
					{
						port.Close();
					}
					catch { }
				}
            }
            // Parse state and queues are cleared so a later Open does not join old partial bytes
            // with new data.
            recvBuffer.Clear();
            tempRecvQueue.Clear();
            recvQueue.Clear();
            isOpen = false;
        }

        List<byte> recvBuffer = new List<byte>();
        List<BinaryPacket> tempRecvQueue = new List<BinaryPacket>();
        Queue<BinaryPacket> recvQueue = new Queue<BinaryPacket>();

		/// <summary>
		/// Tries every parser at each offset. A parser that returns no packet but a positive shift
		/// is asking for more bytes, so parsing stops and the tail is kept for the next
		/// DataReceived. When no parser wants more bytes, the byte is dropped and the next offset
		/// is tried.
		/// </summary>
		private void ParseRecvBuffer()
		{
			int pos = 0;
			while (pos < recvBuffer.Count)
			{
				BinaryPacket pkt = null;
				bool needWait = false;
				foreach (BinaryPacketParser parser in parsersToRecv)
				{
					int shift;
					pkt = parser(recvBuffer, pos, out shift);
					if (pkt != null)
					{
						pos += shift;
						tempRecvQueue.Add(pkt);
						break;
					}
					needWait |= shift > 0;
				}
				if (pkt == null) // Если в буфере байт осталось неопознанное окончание пакета...
				{
					// ...если парсерам потребовалось больше байт - делаем паузу в разборе до появления этих байт.
					if (needWait)
						break;
					// Если такого не было - не обрабатываем этот байт в дальнейшем.
					pos++;
				}
			}
			// Only the consumed or skipped prefix is removed; bytes still waiting for a packet
			// stay at the front of the buffer.
			recvBuffer.RemoveRange(0, pos);
		}

        /// <summary>
        /// Помещает разобранные пакеты в очередь приёма, если она используется, а также вызывает поток
        /// событий Received после того, как порт излучил событие DataReceived.
        /// </summary>
        private void ProcessParsedRecvPackets()
		{
			if (tempRecvQueue.Count <= 0)
				return;
            // The flags are checked again inside the lock, because Receive can clear waitRecv
            // between the first check and taking the lock.
            if (waitRecv || accumulateRecv)
            {
                lock (recvQueue)
                    if (waitRecv || accumulateRecv)
                    {
                        foreach (BinaryPacket bp in tempRecvQueue)
                            recvQueue.Enqueue(bp);
                        // Wakes a Receive blocked in Monitor.Wait on the same queue.
                        Monitor.Pulse(recvQueue);
                    }
            }
			// Если имеются клиенты, присоединившиеся к потоку событий о пакетах:
			if (asyncInvoker != null)
			{
				// The delegate is copied to a local so that concurrent add or remove cannot make
				// it null between the check and the call.
				EventHandler<ReceivedEventArgs> invokeHandler = receivedHandler;
				if (invokeHandler != null)
				{
					// Errors from the invoker are swallowed so a failing handler cannot break
					// reception on the port thread.
					try
					{
						foreach (BinaryPacket bp in tempRecvQueue)
                            // Асинхронно вызываем методы-обработчики событий о пакетах.
                            asyncInvoker(invokeHandler, this, new ReceivedEventArgs(bp));
                    }
					catch { }
				}
			}
			tempRecvQueue.Clear();
		}

		private BinaryPacketParser[] parsersToRecv;

		// Описатели событий

		/// <summary>
		/// Принимает поступившие в порт данные и производит их разбор.
		/// </summary>
		/// <param name="sender">Источник.</param>
		/// <param name="e">Содержит данные о событии.</param>
		private void port_DataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			// Runs on the SerialPort event thread; recvBuffer and tempRecvQueue are used without
			// locks, so only this handler may touch them while the port is open.
			byte[] bytes = new byte[port.BytesToRead];
			if (port.Read(bytes, 0, bytes.Length) != bytes.Length)// Если что-то пошло не так...
			{
				throw new Exception();
			}
			recvBuffer.AddRange(bytes); // Байты сразу же попадают во внутренний буфер.

            // Далее байты разбираются с целью выделения из них "осмысленных" пакетов и конструирования пакетов.
            ParseRecvBuffer();
			// Выдаются событие и сохраняются разобранные пакеты.
			ProcessParsedRecvPackets();
		}

		/// <summary>
		/// Packets rejected by the filter are dequeued and lost. The caller must hold the lock on
		/// recvQueue.
		/// </summary>
		private BinaryPacket FilterRecvQueue(PacketFilter filter)
		{
			while (recvQueue.Count > 0)
			{
				BinaryPacket retVal = recvQueue.Dequeue();
				if (filter(retVal))
					return retVal;
			}
			return null;
		}

		/// <summary>
		/// Ожидает прием пакета, удовлетворяющего критериям, предоставленным фильтром.
		/// </summary>
		/// <param name="millisecondsTimeout">Максимальный срок ожидания приема пакета в миллисекундах.</param>
		/// <param name="filter">Ссылка на функцию-фильтр, которая будет анализировать
		/// входящие пакеты.
		/// <note type="caution">Если в эту процедуру передать null, возникнет исключение.</note></param>
		/// <param name="discardAccumulatedRecv">При этом значении true все накопленные пакеты, поступившие до запуска
		/// метода, удаляются.
		/// При false накопленные пакеты также проверяются фильтром.</param>
		/// <returns>Ссылка на первый полученный пакет, прошедший фильтр.
		/// Если не дождался этого пакета - то null.</returns>
		/// <exception cref="ArgumentNullException">Фильтр задан пустой ссылкой.</exception>
		/// <exception cref="InvalidOperationException">COM-порт не открыт.</exception>
		public BinaryPacket Receive(int millisecondsTimeout, PacketFilter filter, bool discardAccumulatedRecv)
		{
			if (filter == null)
				throw new ArgumentNullException();
			if (!isOpen)
				throw new InvalidOperationException();
			Stopwatch sw = Stopwatch.StartNew();
			lock (recvQueue)
			{
				// Accumulated packets are checked, or dropped, only when accumulation is on;
				// otherwise the queue holds only what arrives while waitRecv is set.
				if (accumulateRecv)
				{
                    if (discardAccumulatedRecv)
					    recvQueue.Clear();
                    else
                    {
                        BinaryPacket p = FilterRecvQueue(filter);
                        if (p != null)
                            return p;
                    }
				}
				waitRecv = true;
				try
				{
                    // Time spent checking the backlog counts against the timeout; a negative
                    // remainder becomes 0 so Monitor.Wait does not take -1, which means wait
                    // forever.
                    int delta = millisecondsTimeout - (int)sw.ElapsedMilliseconds;
                    if (delta < 0) delta = 0;
					while (true)
					{
						// Wait releases the lock so the receive thread can enqueue. false means
						// the timeout ran out, and the queue is still filtered once more before
						// null is returned.
						bool pulsed = Monitor.Wait(recvQueue, delta);
						BinaryPacket p = FilterRecvQueue(filter);
						if (!pulsed || p != null)
							return p;
                        // A pulse whose packets all failed the filter continues the wait with only
                        // the remaining time, e.g. 1000 ms timeout, 300 ms used, wait 700 ms more.
                        delta = millisecondsTimeout - (int)sw.ElapsedMilliseconds;
                        if (delta <= 0)
                            break;
					}
				}
				finally
				{
					waitRecv = false;
				}
			}
			return null;
		}

		/// <summary>
		/// Ожидает прием пакета, удовлетворяющего критериям, предоставленным фильтром.
		/// </summary>
		/// <param name="millisecondsTimeout">Максимальный срок ожидания приема пакета в миллисекундах.</param>
		/// <param name="filter">Ссылка на функцию-фильтр, которая будет анализировать
		/// входящие пакеты.
		/// <note type="caution">Если в эту процедуру передать null, возникнет исключение.</note></param>
		/// <returns>Ссылка на первый полученный пакет, прошедший фильтр.
		/// Если не дождался этого пакета - то null.</returns>
		/// <exception cref="ArgumentNullException">Фильтр задан пустой ссылкой.</exception>
		/// <exception cref="InvalidOperationException">COM-порт не открыт.</exception>
		public BinaryPacket Receive(int millisecondsTimeout, PacketFilter filter)
        {
            return Receive(millisecondsTimeout, filter, false);
        }

        /// <summary>
        /// Пример функции-фильтра для методов Receive. Пропускает "все"
        /// пакеты. Предназначен для проверки соответствия COM-порта и его настройки.
        /// </summary>
        /// <param name="packet">Класс пакета, который был построен согласно правилам разбора
        /// входящих пакетов.</param>
        /// <returns>True, если пакет удовлетворяет критериям (то есть проходит фильтр), false - если нет.</returns>
        public static bool AllPacketsFilter(BinaryPacket packet)
        {
            return true;
        }

		System.EventHandler sendedHandler;
        /// <summary>
        /// Происходит после завершения асинхронной отправки пакета.
        /// Пользователь может использовать это событие если необходимо выяснить момент фактической отправки
        /// этого пакета.
        /// </summary>
        public event System.EventHandler Sended
		{
			add
			{
				EventHandler sended = sendedHandler;
				EventHandler assumed;
				do
				{
					assumed = sended;
					EventHandler newDelegate = (EventHandler)Delegate.Combine(assumed, value);
					sended = System.Threading.Interlocked.CompareExchange(ref sendedHandler, newDelegate, assumed);
				}
				while (sended != assumed);
			}
			remove
			{
				EventHandler sended = sendedHandler;
				EventHandler assumed;
				do
				{
					assumed = sended;
					EventHandler newDelegate = (EventHandler)Delegate.Remove(assumed, value);
					sended = System.Threading.Interlocked.CompareExchange(ref sendedHandler, newDelegate, assumed);
				}
				while (sended != assumed);
			}
		}

		AutoResetEvent sendingEvent;

		/// <summary>
		/// The event is set in finally even when EndWrite throws, otherwise the next Send would
		/// block forever.
		/// </summary>
		private void SendCallback(IAsyncResult ar)
		{
            try
            {
                try
                {
                    port.BaseStream.EndWrite(ar);
                }
                finally
                {
                    sendingEvent.Set();
                }
                // Если имеются клиенты, присоединившиеся к потоку событий об успешной отправке пакетов:
                if (asyncInvoker != null)
                {
                    EventHandler invokeHandler = sendedHandler;
                    if (invokeHandler != null)
                        asyncInvoker(invokeHandler, this, EventArgs.Empty);
                }
            }
            catch { }
        }

        /// <summary>
		/// Отправляет пакет данных в COM-порт.
		/// </summary>
		/// <param name="packet">Ссылка на пакет данных для отправки в COM-порт.
		/// В порт записываются байты, возвращаемые методом GetBytes пакета.</param>
		/// <exception cref="ArgumentNullException"><paramref name="packet"/> - null.</exception>
        /// <exception cref="InvalidOperationException">COM-порт не открыт.</exception>
		public void Send(BinaryPacket packet)
		{
			if (packet == null)
				throw new ArgumentNullException();
			if (!isOpen)
				throw new InvalidOperationException();
			byte[] bytes = packet.GetBytes();
			// Вызываем метод отсылки в COM-порт.
			sendingEvent.WaitOne();
			try
			{
				port.BaseStream.BeginWrite(bytes, 0, bytes.Length, SendCallback, null);
			}
			catch
			{
				// If BeginWrite throws, the event is released and the exception is swallowed, so
				// the caller gets no error.
				sendingEvent.Set();
			}
        }

        /// <summary>
        /// Отправляет пакет, вызывает ожидание приема ответного пакета, удовлетворяющего критериям фильтра.
        /// Если получится - то возвращает ссылку на принятый пакет, если нет - null. Подходит для случаев, когда
        /// отправленный пакет требует однозначного ответа.
        /// Действие этого метода аналогично одному из вызовов семейства методов Receive непосредственно после
        /// вызова Send.
        /// </summary>
        /// <param name="sendPacket">Отсылаемый пакет. Отсылка производится синхронно, перед ней
        /// накопленные ранее пакеты отбрасываются.</param>
        /// <param name="millisecondsRecvTimeout">Максимальный срок ожидания приема пакета в миллисекундах.</param>
        /// <param name="filter">Ссылка на функцию-фильтр, которая будет анализировать
        /// входящие пакеты.
        /// <note type="caution">Если в эту процедуру передать null, возникнет исключение.</note></param>
        /// <returns>Ссылка на первый полученный пакет, прошедший фильтр.
        /// Если не дождался этого пакета - то null.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="sendPacket"/> или <paramref name="filter"/> -
        /// null.</exception>
        /// <exception cref="InvalidOperationException">COM-порт не открыт.</exception>
        public BinaryPacket Transaction(BinaryPacket sendPacket, int millisecondsRecvTimeout, PacketFilter filter)
        {
            if (sendPacket == null || filter == null)
                throw new ArgumentNullException();
            if (!isOpen)
                throw new InvalidOperationException();
            byte[] bytes = sendPacket.GetBytes();
            // Accumulated packets are discarded before the write because a reply can only arrive
            // after the request; packets arriving between the write and the wait are still lost
            // unless accumulation is on.
            if (accumulateRecv)
                lock (recvQueue)
                    recvQueue.Clear();
            // Waits for any pending asynchronous Send so the request bytes do not interleave with
            // it on the stream.
            sendingEvent.WaitOne();
            try
            {
                port.BaseStream.Write(bytes, 0, bytes.Length);
            }
            finally
            {
                sendingEvent.Set();
            }
            return Receive(millisecondsRecvTimeout, filter, false);
        }

        /// <summary>
        /// Отправляет пакет и ожидает ответ, повторяя это определенное количество раз с тем же тайм-аутом.
        /// Если получится - то прерывает повторы и возвращает ссылку на принятый пакет, если нет -
        /// null (в этом случае все попытки - закончены). Подходит для случаев, когда
        /// отправленный пакет требует однозначного ответа.
        /// </summary>
        /// <param name="sendPacket">Отсылаемый пакет.</param>
        /// <param name="millisecondsRecvTimeout">Максимальный срок ожидания приема пакета в миллисекундах
        /// для каждого ожидания.</param>
        /// <param name="filter">Ссылка на функцию-фильтр, которая будет анализировать
        /// входящие пакеты.
        /// <note type="caution">Если в эту процедуру передать null, возникнет исключение.</note></param>
        /// <param name="count">Количество попыток (должно быть строго больше 0, иначе возникнет исключение).</param>
        /// <returns>Ссылка на первый полученный пакет, прошедший фильтр.
        /// Если не дождался этого пакета - то null.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="sendPacket"/> или <paramref name="filter"/> -
        /// null.</exception>
        /// <exception cref="InvalidOperationException">COM-порт не открыт.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="count"/> отрицательное или 0.</exception>
        public BinaryPacket Transaction(BinaryPacket sendPacket, int millisecondsRecvTimeout, PacketFilter filter, int count)
        {
            if (count <= 0)
                throw new ArgumentOutOfRangeException();
            // Each attempt resends the request and gets a full timeout, so the worst case is count
            // times millisecondsRecvTimeout.
            for (int i = 0; i < count; i++)
            {
                BinaryPacket result = Transaction(sendPacket, millisecondsRecvTimeout, filter);
                if (result != null)
                    return result;
            }
            return null;
        }

		#region IDisposable Members

		/// <summary>
		/// Выполняет разрушение объекта этого класса. Автоматически закрывает порт и освобождает связанные ресурсы.
		/// </summary>
		public void Dispose()
        {
            Close();
            if (sendingEvent != null)
            {
                sendingEvent.Dispose();
                sendingEvent = null;
            }
        }

        #endregion

    }
}

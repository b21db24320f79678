using System;
using System.ComponentModel;
using MyLib;

namespace LanvaDor.Common
{
	// Базовый класс для таблиц коэффициента на счетчиках
	public abstract class ConfigPartView
	{
		// Устанавливает источник данных для отображения
		public abstract void SetSource(object source);

		// Наименование раздела в конфигурации счетчика
		[Browsable(false)]
		public virtual string ViewName { get { return String.Empty; } }

		// Возвращает наименование раздела в конфигурации счетчика
		public override string ToString()
		{
			// ToString returns ViewName so a list or combo box bound to views shows the section
			// name; the base view returns an empty string.
			return this.ViewName;
		}
	}

	// Класс, описывающий параметризованный класс элемента таблиц коэффициентов
    public class ConfigPartView<T> : ConfigPartView
    {
		private T source;
		[Browsable(false)]
		public T Source
		{
			get { return this.source; }
			set
			{
				// The field is assigned before UpdateFromSource so overrides read the new value
				// through Source.
				this.source = value;
				this.UpdateFromSource();
			}
		}

		// Обновляет элементы просмотра из Source
		protected virtual void UpdateFromSource() { }

		public override void SetSource(object source)
		{
			// The cast throws InvalidCastException when source is not a T; null passes only when T
			// is a reference or nullable type.
			this.Source = (T)source;
		}
    }
}

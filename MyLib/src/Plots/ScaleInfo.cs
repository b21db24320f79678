using System;
using System.Collections.Generic;

namespace MyLib.Plots
{
    /// <summary>
    /// Описывает шкалу осциллограммы.
    /// </summary>
    public class ScaleInfo
    {
        List<float> values = new List<float>();
        /// <summary>
        /// Возвращает список отметок шкалы.
        /// </summary>
        public IList<float> Values { get { return values; } }
        /// <summary>
        /// Минимальное значение шкалы.
        /// </summary>
        public float MinValue { get; set; }
        /// <summary>
        /// Максимальное значение шкалы.
        /// </summary>
        public float MaxValue { get; set; }
        /// <summary>
        /// Получает или задаёт признак того, что шкала фиксирована.
        /// </summary>
        public bool Fixed { get; set; }
        /// <summary>
        /// Возвращает формат, который следует использовать для печати значений шкалы.
        /// </summary>
        public string Format { get; private set; }
        /// <summary>
        /// Получает пример строки, которая будет напечатана на шкале с наибольшим
        /// значением.
        /// </summary>
        public string SampleText { get; private set; }
        /// <summary>
        /// Производит перерасчёт <see cref="Values"/> на основании <see cref="MinValue"/>,
        /// <see cref="MaxValue"/> и значения <paramref name="maxCount"/>, а также устанавливает значение
        /// <see cref="Format"/>.
        /// </summary>
        /// <param name="maxCount">Желаемое число делений шкалы.Результат может иметь отличное от этого значения (возможно, на 1)
        /// число делений, но никогда не превышает это значение.</param>
        public void RecalcScale(int maxCount)
        {
            double step = (this.MaxValue - this.MinValue) / maxCount;
            bool invert = step < 0;
            if (invert)
                step = -step;
            // Scales step to a mantissa in [1, 10), e.g. range 0..7 with maxCount 5 gives step
            // 1.4, exponent 0, mantissa 1.4.
            int exponent = (int)Math.Floor(Math.Log10(Math.Abs(step)));
            step *= Math.Pow(10, -exponent);
            int precision = 0;
            // The mantissa is rounded up to 1, 2, 2.5 or 5 so there are no more divisions than
            // maxCount; at 5 or above it becomes 1 at the next power of ten.
            if (step == 2.5)
                precision = 1; // Это сделано исключительно для избежания "нехороших" ошибок округления.
            else if (step != 1 && step != 2 && step != 5)
            {
                if (step < 2)
                    step = 2;
                else if (step < 2.5)
                {
                    step = 2.5;
                    precision = 1;
                }
                else if (step < 5)
                    step = 5;
                else
                {
                    step = 1;
                    ++exponent;
                }
            }
            // Decimal places follow the step size: step 0.25 gives exponent -1, precision 1+1 = 2,
            // format "0.00".
            precision -= exponent;
            step *= Math.Pow(10, exponent);
            if (invert)
                step = -step;
            // The first mark is the smallest multiple of step not below MinValue; e.g. 0..7 with
            // step 2 gives marks 0,2,4,6.
            double start = Math.Ceiling(this.MinValue / step) * step;
            int stepsCount = 1 + (int)Math.Floor((this.MaxValue - start) / step);
            this.values.Clear();
            if (this.values.Capacity < stepsCount)
                this.values.Capacity = stepsCount;
            // With fewer than three marks only the ends are shown, with one more decimal place
            // because they are not multiples of the step.
            if (stepsCount < 3)
            {
                ++precision;
                this.values.Add(this.MinValue);
                this.values.Add(this.MaxValue);
            }
            else
            {
                for (int i = 0; i < stepsCount; i++)
                    this.values.Add((float)(start + step * i));
            }
            this.Format = precision <= 0 ? "0" : "0." + new string('0', precision);
            string minus = this.MinValue < 0 || this.MaxValue < 0 ? "-" : string.Empty;
            // Log10 of a zero bound gives negative infinity; the cast result is then undefined.
            // The digit count is limited to the range 0..10.
            int expMin = (int)Math.Floor(Math.Log10(Math.Abs(this.MinValue)));
            int expMax = (int)Math.Floor(Math.Log10(Math.Abs(this.MaxValue)));
            int exponentOfSample = Math.Max(expMin, expMax);
            this.SampleText = minus + new string('0', exponentOfSample < 0 ? 0 : exponentOfSample < 10 ? exponentOfSample : 10) + this.Format;
        }
        /// <summary>
        /// Производит перерасчёт <see cref="Values"/> на входимость сетки в диапазон
        /// от 0 до 1 (включительно) с разбиением этого диапазона на
        /// <paramref name="spanCount"/> равных частей.
        /// </summary>
        /// <param name="spanCount">Количество равных частей диапазона от 0 до 1 включительно.
        /// Число ячеек сетки равно отнюдь не этому значению, а на 1 меньшему, так как сетка
        /// строится до краёв диапазона.</param>
        public void CalcFixedGrid(int spanCount)
        {
            MinValue = 0.0f;
            MaxValue = 1.0f;
            // Earlier marks are replaced. Only interior marks are added, e.g. spanCount 4 gives
            // 0.25, 0.5, 0.75.
            values.Clear();
            if (values.Capacity < spanCount + 1)
                values.Capacity = spanCount + 1;
            for (int i = 1; i < spanCount; i++)
                values.Add((float)i / (float)spanCount);
        }
    }
}

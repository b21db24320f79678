using System.Collections.Generic;
using System.Drawing;

namespace MyLib.Plots
{
    /// <summary>
    /// Класс, описывающий полную осциллограмму, отображаемую на панели осциллографа. Включает в себя
    /// непосредственно данные осциллограммы, описание шкалы и перьев отображения.
    /// </summary>
    public class Oscillogram
    {
        /// <summary>
        /// Возвращает список точек осциллограммы в условных единицах.
        /// </summary>
        public IList<float> Values { get; set; }
        /// <summary>
        /// Возвращает описание шкалы осциллограммы типа <see cref="MyLib.Plots.ScaleInfo"/>.
        /// </summary>
        public ScaleInfo Scale { get; set; }
        /// <summary>
        /// Возвращает перо для рисования линии, соединяющей точки осциллограммы.
        /// </summary>
        public Pen Pen { get; set; }
        /// <summary>
        /// Возвращает кисть для рисования окружностей, соотвествующих точкам осциллограммы.
        /// </summary>
        public Brush Brush { get; set; }
        /// <summary>
        /// Возвращает или задаёт ширину отображения одной точки осциллограммы. Корректирует всю горизонтальную
        /// прокладку.
        /// </summary>
        public float PointWidth { get; set; }
    }
}

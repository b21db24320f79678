using System;
using System.Collections.Generic;
using System.Linq;

namespace MyLib
{
    public static class ListTools
    {
        /// <summary>
        /// Возвращает true, если в двух списках заданные диапазоны
        /// элементов совпадают.
        /// </summary>
        /// <typeparam name="T">Тип элементов списков.</typeparam>
        /// <param name="listA">Список, из которого будет выполняться сравнение.</param>
        /// <param name="startIndexA">Индекс первого элемента в <paramref name="listA"/> для сравнения.</param>
        /// <param name="listB">Список, с которым будет производиться сравнение.</param>
        /// <param name="startIndexB">Индекс первого элемента, с которым будет произведено сравнение.</param>
        /// <param name="count">Количество элементов для сравнения в обоих списках.</param>
        /// <returns>True, если нет, то false. Если хотя бы в одном из списков не хватает количества элементов
        /// для чтения, то возвращается false.</returns>
        public static bool Equals<T>(IList<T> listA, int startIndexA, IList<T> listB, int startIndexB,
            int count)
        {
            // Ranges that reach past the end return false rather than throwing; with count 0 the
            // result is true. Element Equals throws on null elements in listA.
            if (startIndexA + count > listA.Count || startIndexB + count > listB.Count)
                return false;
            for (int i = 0; i < count; i++)
                if (!listA[startIndexA + i].Equals(listB[startIndexB + i]))
                    return false;
            return true;
        }
    }
}

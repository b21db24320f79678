using System;

namespace MyLib
{
    public static class LinearAlgebra
    {
        #region Вспомогательные функции для решения СЛАУ

        /// <summary>
        /// Находит решение СЛАУ, используя метод Гаусса.
        /// <para>slae - расширенная матрица системы из n строк и n + 1 столбцов.</para>
        /// <para>Возвращается null, если система не имеет решения или имеет бесчисленное множество решений.</para>
        /// </summary>
        public static double[] ResolveSlae(double[,] slae)
        {
            // rank is the number of equations and unknowns; the matrix must have exactly one extra
            // column holding the right-hand sides.
            int rank = slae.GetLength(0);
            if (slae.GetLength(1) != rank + 1)
                throw new ArgumentException();

            // The input is copied into jagged rows so that row swaps are plain reference swaps and
            // the caller's array is never modified.
            double[][] resultMatrix = new double[rank][];
            for (int i = 0; i < rank; i++)
            {
                double[] row = new double[rank + 1];
                for (int j = 0; j <= rank; j++)
                    row[j] = slae[i, j];
                resultMatrix[i] = row;
            }

            // Прямой ход.

            for (int col = 0; col < rank - 1; col++)
            {
                // Выбрать ведущую строку.

                double norm = Math.Abs(resultMatrix[col][col]);
                // Partial pivoting: the row with the largest absolute value in this column becomes
                // the leading row, which limits rounding error.
                int leadingRow = col;
                for (int row = col + 1; row < rank; row++)
                {
                    double newNorm = Math.Abs(resultMatrix[row][col]);
                    if (newNorm > norm)
                    {
                        norm = newNorm;
                        leadingRow = row;
                    }
                }
                // An all-zero column below the diagonal means the system has no unique solution,
                // so null is returned.
                if (norm == 0)
                    return null;
                if (leadingRow != col)
                {
                    double[] tempLine = resultMatrix[leadingRow];
                    resultMatrix[leadingRow] = resultMatrix[col];
                    resultMatrix[col] = tempLine;
                }

                // Нормировать col-ю строку по ведущему коэффициенту.
                
                double[] thisLine = resultMatrix[col];
                // After this loop the diagonal element is taken as 1; it is not rewritten, and
                // later steps never read it.
                double thisMultiplier = thisLine[col];
                for (int j = col + 1; j <= rank; j++)
                    thisLine[j] /= thisMultiplier;
                
                // Исключить col-ю неизвестную.
                
                for (int row = col + 1; row < rank; row++)
                {
                    double[] otherLine = resultMatrix[row];
                    double otherMultiplier = otherLine[col];
                    // Elimination starts at col + 1 because entries left of the diagonal are never
                    // read again, so they are not zeroed.
                    for (int j = col + 1; j <= rank; j++)
                        otherLine[j] -= otherMultiplier * thisLine[j];
                }
            }

            // Проверить, что последний ведущий коэффициент не равен нулю, и нормировать последнюю строку.

            {
                // The last row is not covered by the forward loop, so its pivot is checked and
                // normalized here. For rank 1 this is the only step.
                double thisMultiplier = resultMatrix[rank - 1][rank - 1];
                if (thisMultiplier == 0)
                    return null;
                resultMatrix[rank - 1][rank] /= thisMultiplier;
            }

            // Обратный ход.

            for (int col = rank - 1; col > 0; col--)
            {
                // Back substitution: the unknown in column col is already final and is subtracted
                // from every row above it, leaving the solution in the last column.
                double value = resultMatrix[col][rank];
                for (int row = col - 1; row >= 0; row--)
                {
                    double[] line = resultMatrix[row];
                    line[rank] -= line[col] * value;
                }
            }
            
            // Преобразование расширенной матрицы к вектору ответов.

            return Array.ConvertAll(resultMatrix, (double[] line) => line[rank]);
        }

        #endregion

        #region Вспомогательные функции для обращения матрицы

        /// <summary>
        /// Находит обратную матрицу для квадратной матрицы M через присоединенную матрицу.
        /// <para>Возвращается null, если M вырождена.</para>
        /// </summary>
        public static double[,] Invert(double[,] M)
        {
            int rank = M.GetLength(0);
            if (M.GetLength(1) != rank)
                throw new ArgumentException();

            // Cofactor inversion costs a full determinant per element, so it is practical only for
            // small matrices.
            double determinant = Determinant(M);
            if (determinant == 0)
                return null;
            double determinant_inverse = 1 / determinant;

            double[,] result = new double[rank, rank];
            // The cofactor sign alternates by row and by column, giving (-1)^(i+j); for example i
            // = 1, j = 2 gives +.
            for (int i = 0, sign_i = 1; i < rank; i++, sign_i = -sign_i)
                for (int j = 0, sign_ij = sign_i; j < rank; j++, sign_ij = -sign_ij)
                {
                    double scaledMinor = determinant_inverse * Determinant(MinorSquareMatrix(M, i, j));
                    // The result is stored transposed at [j, i], since the inverse is the adjugate
                    // (transposed cofactors) divided by the determinant.
                    result[j, i] = sign_ij > 0 ? scaledMinor : -scaledMinor;
                }
            return result;
        }

        /// <summary>
        /// Находит определитель квадратной матрицы M путем рекурсивного разложения по первой строке.
        /// </summary>
        public static double Determinant(double[,] M)
        {
            int rank = M.GetLength(0);
            if (M.GetLength(1) != rank)
                throw new ArgumentException();
            
            // Sizes 1 to 3 use closed formulas, which ends the recursion and avoids building
            // minors for small matrices. The empty matrix, the minor of a 1x1 one, has determinant 1.
            if (rank == 0)
                return 1;
            if (rank == 1)
                return M[0, 0];
            if (rank == 2)
                return M[0, 0] * M[1, 1] - M[0, 1] * M[1, 0];
            if (rank == 3)
                return M[0, 0] * M[1, 1] * M[2, 2] - M[0, 0] * M[1, 2] * M[2, 1] - M[0, 1] * M[1, 0] * M[2, 2] + M[0, 1] * M[1, 2] * M[2, 0] + M[0, 2] * M[1, 0] * M[2, 1] - M[0, 2] * M[1, 1] * M[2, 0];

            double result = 0;
            // Laplace expansion along the first row with alternating signs; the cost grows
            // factorially with rank.
            for (int j = 0, sign_j = 1; j < rank; j++, sign_j = -sign_j)
            {
                double thisTerm = M[0, j] * Determinant(MinorSquareMatrix(M, 0, j));
                if (sign_j > 0)
                    result += thisTerm;
                else
                    result -= thisTerm;
            }
            return result;
        }

        /// <summary>
        /// Находит минор квадратной матрицы M, вычеркивая строку row и столбец column.
        /// </summary>
        public static double[,] MinorSquareMatrix(double[,] M, int row, int column)
        {
            int size = M.GetLength(0);
            if (M.GetLength(1) != size)
                throw new ArgumentException();

            // Array.Copy on a two-dimensional array treats it as one flat row-major sequence, so
            // every offset below is row * width + column.
            int minorRank = size - 1;
            double[,] result = new double[minorRank, minorRank];

            // Rows above the removed row: the leading piece before the removed column, then each
            // row's tail joined with the next row's head in one copy of minorRank elements, then
            // the last tail.
            if (row > 0)
            {
                Array.Copy(M, 0, result, 0, column);
                for (int i = 0; i < row - 1; i++)
                    Array.Copy(M, column + 1 + i * size, result, column + i * minorRank, minorRank);
                Array.Copy(M, column + 1 + (row - 1) * size, result, column + (row - 1) * minorRank, minorRank - column);
            }
            // Rows below the removed row are copied the same way, shifted up by one row in the
            // source. For example, for 3x3 with row = 1, column = 0, the source offsets 1, 2, 7, 8
            // land at 0, 1, 2, 3.
            if (row < minorRank)
            {
                Array.Copy(M, (row + 1) * size, result, row * minorRank, column);
                for (int i = row; i < minorRank - 1; i++)
                    Array.Copy(M, column + 1 + (i + 1) * size, result, column + i * minorRank, minorRank);
                Array.Copy(M, column + 1 + minorRank * size, result, column + (minorRank - 1) * minorRank, minorRank - column);
            }

            return result;
        }

        #endregion
    }
}

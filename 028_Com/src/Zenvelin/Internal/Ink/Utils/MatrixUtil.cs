/*
 * Helpers for WPF Matrix values: Invert returns an inverted copy, and GetType reads the matrix's
 * private _type field by reflection to report its MatrixTypes state, returning
 * TRANSFORM_IS_IDENTITY when that field is not found.
 */
using System;
using System.Windows.Media;

namespace Zenvelin.Internal.Ink.Utils
{
    public static class MatrixUtil
    {
        public static Matrix Invert(Matrix m)
        {
            // Matrix is a struct, so inverting the copy leaves the caller's value unchanged;
            // Invert throws when the matrix is not invertible.
            Matrix ret = m;
            ret.Invert();
            return ret;
        }

        /// <summary>
        /// Read matrix's private field to get it's state
        /// </summary>
        /// <param name="matrix"></param>
        /// <returns></returns>
        internal static MatrixTypes GetType(Matrix matrix)
        {
            MatrixTypes matrixType = MatrixTypes.TRANSFORM_IS_IDENTITY;
            var type = matrix.GetType();
            var mi = type.GetField("_type", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);

            if (mi == null)
            {
                Console.WriteLine(string.Format("没有获取到相应的属性:{0}", "_type"));
            }
            else
            {
                matrixType = (MatrixTypes)mi.GetValue(matrix);
            }

            return matrixType;
        }
    }
}

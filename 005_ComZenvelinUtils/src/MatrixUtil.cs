/*
 * Inverts WPF transform matrices and transforms, and reads a Matrix's non-public "_type" field
 * through reflection.
 */
using System;
using System.Reflection;
using System.Windows.Media;

namespace Com.Zenvelin.Utils
{
    public static class MatrixUtil
    {
        /// <summary>
        /// 获取变换矩阵的逆矩阵
        /// </summary>
        /// <param name="m">变换矩阵</param>
        /// <returns>反变换矩阵</returns>
        public static Matrix Invert(Matrix m)
        {
            // Matrix is a struct, so only the local copy is inverted and the caller's m stays
            // unchanged. A non-invertible matrix makes Invert throw.
            Matrix matrix = m;
            matrix.Invert();
            return matrix;
        }

        /// <summary>
        /// 获取变换的逆变换
        /// </summary>
        /// <param name="transform">对应的变换</param>
        /// <returns>逆变换</returns>
        public static Transform Invert(Transform transform)
        {
            // Value returns the transform's current matrix as a struct copy, so the source
            // transform is left untouched and a new MatrixTransform wraps the inverse.
            Matrix matrix = transform.Value;
            matrix.Invert();
            return new MatrixTransform(matrix);
        }

        /// <summary>
        /// 使用反射安静地说获取变换矩阵的_type属性
        /// </summary>
        /// <param name="matrix">变换矩阵</param>
        /// <returns>变换矩阵的类型枚举</returns>
        internal static MatrixTypes GetType(Matrix matrix)
        {
            MatrixTypes matrixType = MatrixTypes.TRANSFORM_IS_IDENTITY;//在Winform中没有涉及变换 可使用反射获取得到
            // Looks up the field by the name "_type". If it isn't found, the method writes a
            // console message and falls back to TRANSFORM_IS_IDENTITY.
            FieldInfo fieldInfo = matrix.GetType().GetField("_type", BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);

            if (fieldInfo == null)
            {
                Console.WriteLine(string.Format("没有获取到相应的属性:{0}", "_type"));
                return matrixType;
            }
            matrixType = (MatrixTypes)fieldInfo.GetValue(matrix);

            return matrixType;
        }
    }
}

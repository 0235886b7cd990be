/*
 * Offers a Random-like API backed by a cryptographic RandomNumberGenerator, and a Gaussian
 * generator built on it with mean and variance helpers. BfGaussianRandom produces normal values in
 * pairs by the polar method, returning one at once and caching the other for the next call.
 */
using System;
using System.Security.Cryptography;

namespace Evvonex.Base.Utils
{
    /// <summary>
    /// 加密散布，同 Random
    /// </summary>
    /// <remarks>
    /// 使用方式
    ///     new BfRandomGenerator().Next() 
    /// </remarks>
    public class BfRandomGenerator
    {
        public int Next()
        {
            byte[] data = new byte[4];
            generator.GetBytes(data);
            // Masking the sign bit gives 0..int.MaxValue inclusive.
            return BitConverter.ToInt32(data, 0) & int.MaxValue;
        }

        public int Next(int minValue, int maxValue)
        {
            if (minValue > maxValue) throw new ArgumentOutOfRangeException("maxValue");
            if (minValue == maxValue) return minValue;
            // The result is in [minValue, maxValue): (5, 8) gives 5 + Next()%3, so 5, 6 or 7. The
            // difference must fit in int, or it wraps.
            return minValue + (Next() % (maxValue - minValue));
        }
        public int Next(int maxValue)
        {
            if (0 > maxValue) throw new ArgumentOutOfRangeException("maxValue");
            // Next(0) returns 0.
            return Next(0, maxValue);
        }

        public void NextBytes(byte[] buffer)
        {
            if (buffer == null) throw new ArgumentNullException("buffer");
            generator.GetBytes(buffer);
        }


        public double NextDouble()
        {
            byte[] data = new byte[8];
            generator.GetBytes(data);
            // Keeps the top 53 bits, the precision of a double, and divides by 2^53, so the result
            // is in [0, 1).
            return (BitConverter.ToUInt64(data, 0) >> 11) / (double)(1UL << 53);
        }
        private readonly RandomNumberGenerator generator = RandomNumberGenerator.Create();
    }
    /// <summary>
    /// 高斯生成
    /// </summary>
    public class BfGaussianRandom
    {
        private int iset;
        private double gset;
        private readonly BfRandomGenerator r1;
        private readonly BfRandomGenerator r2;
        public BfGaussianRandom()
        {
            r1 = new BfRandomGenerator();
            r2 = new BfRandomGenerator();
            iset = 0;
        }
        public double Next(double exp, double dev)
        {
            if (iset == 0)
            {
                double v1, v2, rsq;
                // Points outside the unit circle are rejected, and so is zero, because Log(0) is
                // undefined.
                do
                {
                    v1 = 2.0 * r1.NextDouble() - 1.0;
                    v2 = 2.0 * r2.NextDouble() - 1.0;
                    rsq = v1 * v1 + v2 * v2;
                } while (rsq >= 1.0 || rsq == 0.0);
                double fac = Math.Sqrt(-2.0 * Math.Log(rsq) / rsq);
                gset = v1 * fac;
                // iset marks gset as a cached standard normal; the next call returns it scaled by
                // that call's exp and dev.
                iset = 1;
                return v2 * fac * dev + exp;
            }
            iset = 0;
            return gset * dev + exp;
        }
        /// <summary>
        /// 期望
        /// </summary>
        /// <param name="arr"></param>
        /// <returns></returns>
        public static double GetExpectation(double[] arr)
        {
            if (arr.Length == 0)
            {
                return 0.0;
            }
            double sum = 0;
            for (int i = 0; i < arr.Length; i++)
            {
                sum += arr[i];
            }
            return sum / arr.Length;
        }

        /// <summary>
        /// 方差
        /// </summary>
        /// <param name="arr"></param>
        /// <param name="expe"></param>
        /// <returns></returns>
        public static double GetDeviation(double[] arr, double expe)
        {
            double dvia = 0.0;
            for (int i = 0; i < arr.Length; i++)
            {
                dvia += Math.Pow(arr[i] - expe, 2);
            }
            // Divides the squared differences by the count with no square root, giving the
            // population variance: [1,3] with expe 2 gives 1. An empty array gives NaN, from 0/0.
            return dvia / arr.Length;
        }
    }
}

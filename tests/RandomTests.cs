/*
 * Checks the ranges and argument checks of BfRandomGenerator, and the mean and spread of a
 * BfGaussianRandom sample.
 */
using System;
using System.Linq;
using Xunit;

namespace Evvonex.Base.Utils.Tests
{
    public class RandomTests
    {
        [Fact]
        public void CryptographicNumbersStayInTheirRanges()
        {
            var random = new BfRandomGenerator();
            for (var i = 0; i < 200; i++)
            {
                Assert.True(random.Next() >= 0);
                Assert.InRange(random.Next(10), 0, 9);
                Assert.InRange(random.Next(-5, 5), -5, 4);
                // NextDouble stays below 1.
                Assert.InRange(random.NextDouble(), 0.0, 0.9999999999);
            }
            // Equal bounds return that bound.
            Assert.Equal(3, random.Next(3, 3));
            var bytes = new byte[32];
            random.NextBytes(bytes);
            Assert.Contains(bytes, b => b != 0);
        }

        [Fact]
        public void BoundsInTheWrongOrderThrow()
        {
            var random = new BfRandomGenerator();
            Assert.Throws<ArgumentOutOfRangeException>(() => random.Next(5, 4));
            Assert.Throws<ArgumentOutOfRangeException>(() => random.Next(-1));
            Assert.Throws<ArgumentNullException>(() => random.NextBytes(null));
        }

        [Fact]
        public void GaussianSampleHasTheGivenExpectationAndVariance()
        {
            var gaussian = new BfGaussianRandom();
            var sample = Enumerable.Range(0, 4000).Select(i => gaussian.Next(10.0, 2.0)).ToArray();
            var expectation = BfGaussianRandom.GetExpectation(sample);
            Assert.InRange(expectation, 9.8, 10.2);
            // Next(10, 2) gives a result near 4, so the second argument is a standard deviation
            // and GetDeviation returns the variance.
            Assert.InRange(BfGaussianRandom.GetDeviation(sample, expectation), 3.5, 4.5);

            Assert.Equal(0.0, BfGaussianRandom.GetExpectation(new double[0]));
            // Mean 2.5 gives (2.25 + 0.25 + 0.25 + 2.25) / 4 = 1.25, a mean of squared distances
            // divided by n.
            Assert.Equal(1.25, BfGaussianRandom.GetDeviation(new[] { 1.0, 2.0, 3.0, 4.0 }, 2.5));
        }
    }
}

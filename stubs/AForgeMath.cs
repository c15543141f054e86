// Replacement for AForge.Math's Complex and FourierTransform.FFT (forward), the transform done by MathNet.Numerics.
using System;
using MathNet.Numerics.IntegralTransforms;

namespace AForge.Math
{
    public struct Complex
    {
        public double Re, Im;
        public Complex(double re, double im) { Re = re; Im = im; }
        public double Magnitude => System.Math.Sqrt(Re * Re + Im * Im);
    }

    public static class FourierTransform
    {
        public enum Direction { Forward = 1 }

        // In place, scaled by 1/n; the length must be a power of two.
        public static void FFT(Complex[] data, Direction direction)
        {
            int n = data.Length;
            if (n < 2 || (n & (n - 1)) != 0) throw new ArgumentException("The data length must be a power of 2.");
            var c = new System.Numerics.Complex[n];
            for (int i = 0; i < n; i++) c[i] = new System.Numerics.Complex(data[i].Re, data[i].Im);
            Fourier.Forward(c, FourierOptions.NoScaling);
            for (int i = 0; i < n; i++) data[i] = new Complex(c[i].Real / n, c[i].Imaginary / n);
        }
    }
}

/*
 * Band-pass IIR filter for a 300 Hz signal with a 0.3–8 Hz passband. The constructor computes the
 * coefficients once. FilterBP then processes one sample per call and keeps delay-line state
 * between calls. Samples must therefore arrive in order, and each signal needs its own instance.
 */
using System;

namespace WinFormBle
{
    public class PulseSignalFilters
    {
        private double[]
            A, d1, d2, w0, w1, w2, // for filters
            d3, d4, w3, w4; // for second filter

        public PulseSignalFilters()
        {
            // poles = 4 gives ipoles = 4 / 4 = 1, so one fourth-order section runs.
            int poles = 2 * 2;

            double samplerate = 300d;
            double cutoff = 8d;
            double cutoffLower = 0.3;

            getFilterCoeffBWBP(poles, samplerate, cutoff, cutoffLower);
        }

        /// <summary>
        /// FilterBP recomputes the section count from Poles, which therefore has to match the
        /// coefficient array lengths.
        /// </summary>
        private int Poles;

        private void getFilterCoeffBWBP(int poles, double samplerate, double cutoff, double cutoffLower)
        {
            //http://www.exstrom.com/journal/sigproc/dsigproc.html

            Int32 ipoles = poles / 4;  // to keep paramter count the same as in chebyshev version
            Poles = poles;

            double phi;
            // phi is the ratio of the cosines at the band sum and difference, here
            // cos(π·8.3/300)/cos(π·7.7/300); only d2 takes its square.
            phi = (Math.Cos(Math.PI * (cutoff + cutoffLower) / samplerate) / Math.Cos(Math.PI * (cutoff - cutoffLower) / samplerate));

            double
                betaTan = (Math.Tan(Math.PI * (cutoff - cutoffLower) / samplerate));
            // beta is the squared tangent of π·7.7/300, where 7.7 Hz is the bandwidth 8 − 0.3.
            double beta = betaTan * betaTan;

            A = new double[ipoles];
            d3 = new double[ipoles];
            d4 = new double[ipoles];
            d1 = new double[ipoles];
            d2 = new double[ipoles];

            w0 = new double[ipoles];
            w1 = new double[ipoles];
            w2 = new double[ipoles];
            w3 = new double[ipoles];
            w4 = new double[ipoles];

            for (Int32 k = 0; k < ipoles; k++)
            {
                // For ipoles = 1, k = 0 gives sin(π/4) ≈ 0.707.
                double Sin45 = Math.Sin(Math.PI * (2.0 * k + 1.0) / (4d * ipoles));
                double Dem = beta + 2 * betaTan * Sin45 + 1.0;

                A[k] = beta / Dem;
                d1[k] = 4d * phi * (1.0 + betaTan * Sin45) / Dem;
                d2[k] = 2d * (beta - 2 * phi * phi - 1.0) / Dem;
                d3[k] = 4d * phi * (1.0 - betaTan * Sin45) / Dem;
                d4[k] = -(beta - 2d * betaTan * Sin45 + 1.0) / Dem;
            }
        }

        public double FilterBP(double val)
        {
            Int32 ipoles = Poles / 4;

            double output = val;

            for (Int32 k = 0; k < ipoles; k++)
            {
                // The new state is the input plus feedback from the four previous states.
                w0[k] = d1[k] * w1[k] + d2[k] * w2[k] + d3[k] * w3[k] + d4[k] * w4[k] + output;

                // The numerator w0 − 2·w2 + w4 is scaled by A. The result feeds the next section,
                // or becomes the return value after the last one.
                output = A[k] * (w0[k] - 2d * w2[k] + w4[k]);

                // Shifting the delay line advances the state by exactly one sample per call.
                w4[k] = w3[k];
                w3[k] = w2[k];
                w2[k] = w1[k];
                w1[k] = w0[k];
            }

            return output;
        }
    }
}

/*
 * Turns a stream of samples into FFT frames. SampleAggregator applies a Hamming window to each
 * sample, and after fftLength samples it runs an in-place forward FFT and raises FftCalculated
 * with the peak absolute sample of that block. The same FftEventArgs and Complex buffer are passed
 * every time and refilled by later Add calls, so handlers have to read the results during the
 * event.
 */
using System;
using NAudio.Dsp;
using System.Diagnostics;
using NAudio.Wave;

namespace SimHub.Plugins.AudioControl
{
    public class FftEventArgs : EventArgs
    {
        [DebuggerStepThrough]
        public FftEventArgs(Complex[] result, float peak)
        {
            Result = result;
            Peak = peak;
        }
        public float Peak { get; set; }
        public Complex[] Result { get; private set; }
    }

    class SampleAggregator
    {
        public event EventHandler<FftEventArgs> FftCalculated;
        public float Peak = 0;
        public bool PerformFFT;

        Complex[] fftBuffer;
        FftEventArgs fftArgs;
        int fftPos;
        int fftLength;
        int m;

        public SampleAggregator(int fftLength)
        {
            if (!IsPowerOfTwo(fftLength))
            {
                throw new ArgumentException("FFT Length must be a power of two");
            }
            // m is log2 of the length, for example 9 for 512, which is the form NAudio's FFT
            // takes.
            this.m = (int)Math.Log(fftLength, 2.0);
            this.fftLength = fftLength;
            this.fftBuffer = new Complex[fftLength];
            this.fftArgs = new FftEventArgs(fftBuffer, 0);
        }

        bool IsPowerOfTwo(int x)
        {
            // A power of two has a single set bit, which x - 1 clears: 512 & 511 is 0, while 384 &
            // 383 is 256.
            return (x & (x - 1)) == 0;
        }

        public void Add(float value)
        {
            float val = Math.Abs(value);
            if (Peak < val)
            {
                Peak = val;
            }

            // The input is real, so Y is cleared, and the window weight depends on the sample's
            // position within the block.
            fftBuffer[fftPos].X = (float)(value * FastFourierTransform.HammingWindow(fftPos, fftLength));
            fftBuffer[fftPos].Y = 0;
            fftPos++;
            if (fftPos >= fftLength)
            {
                fftPos = 0;
                FastFourierTransform.FFT(true, m, fftBuffer);
                this.fftArgs.Peak = Peak;
                FftCalculated?.Invoke(this, fftArgs);
                // Peak resets only after the event, so each reported peak covers exactly the
                // samples of the block just transformed.
                Peak = 0;
            }
        }
    }
}

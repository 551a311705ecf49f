using System;
using System.Security.Cryptography;

namespace GTReader
{
    /// <summary>
    /// Salsa20/20 stream cipher (D. J. Bernstein's public specification) with a 32-byte key and
    /// an 8-byte nonce, the block counter starting at 0. As a stream cipher, encrypting and
    /// decrypting are the same XOR with the key stream, so one transform serves both. The GT
    /// telemetry packets are encrypted this way (GTDecrypt, GT7LatestDecrypt).
    /// </summary>
    public sealed class Salsa20CryptoTransform : ICryptoTransform
    {
        /// <summary>
        /// The four constant words of the state, at positions 0, 5, 10 and 15.
        /// </summary>
        private static readonly uint[] Sigma = { 0x61707865, 0x3320646e, 0x79622d32, 0x6b206574 }; // "expand 32-byte k"
        private readonly uint[] state = new uint[16];
        private readonly byte[] keyStream = new byte[64];
        /// <summary>
        /// Starting at 64 makes the first byte transformed generate a block.
        /// </summary>
        private int keyStreamPos = 64;

        public Salsa20CryptoTransform(byte[] key, byte[] iv)
        {
            if (key == null || key.Length != 32) throw new ArgumentException("Salsa20 needs a 32-byte key", nameof(key));
            if (iv == null || iv.Length != 8) throw new ArgumentException("Salsa20 needs an 8-byte nonce", nameof(iv));
            state[0] = Sigma[0];
            // Key words 0–3 go to state 1–4 and words 4–7 to state 11–14; the nonce fills 6–7 and
            // the counter 8–9.
            for (int i = 0; i < 4; i++) state[1 + i] = BitConverter.ToUInt32(key, i * 4);
            state[5] = Sigma[1];
            state[6] = BitConverter.ToUInt32(iv, 0);
            state[7] = BitConverter.ToUInt32(iv, 4);
            state[8] = 0;
            state[9] = 0;
            state[10] = Sigma[2];
            for (int i = 0; i < 4; i++) state[11 + i] = BitConverter.ToUInt32(key, 16 + i * 4);
            state[15] = Sigma[3];
        }

        public int InputBlockSize => 64;
        public int OutputBlockSize => 64;
        public bool CanTransformMultipleBlocks => true;
        /// <summary>
        /// The counter only moves forward and there is no reset, so a transform serves one stream.
        /// </summary>
        public bool CanReuseTransform => false;

        public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
        {
            // Any count is accepted, not just multiples of 64; unused key stream carries over to
            // the next call.
            for (int i = 0; i < inputCount; i++)
            {
                if (keyStreamPos == 64)
                {
                    NextBlock();
                }
                outputBuffer[outputOffset + i] = (byte)(inputBuffer[inputOffset + i] ^ keyStream[keyStreamPos++]);
            }
            return inputCount;
        }

        public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
        {
            var output = new byte[inputCount];
            TransformBlock(inputBuffer, inputOffset, inputCount, output, 0);
            return output;
        }

        private void NextBlock()
        {
            // Rounds run on a copy, since the state must stay unchanged for the add-back and the
            // counter.
            var x = (uint[])state.Clone();
            // Ten double rounds make the 20 rounds of Salsa20/20.
            for (int i = 0; i < 10; i++)
            {
                // Column round
                QuarterRound(x, 0, 4, 8, 12);
                QuarterRound(x, 5, 9, 13, 1);
                QuarterRound(x, 10, 14, 2, 6);
                QuarterRound(x, 15, 3, 7, 11);
                // Row round
                QuarterRound(x, 0, 1, 2, 3);
                QuarterRound(x, 5, 6, 7, 4);
                QuarterRound(x, 10, 11, 8, 9);
                QuarterRound(x, 15, 12, 13, 14);
            }
            for (int i = 0; i < 16; i++)
            {
                // Adding the input state back after the rounds; each word is written out
                // little-endian.
                uint v = unchecked(x[i] + state[i]);
                keyStream[i * 4] = (byte)v;
                keyStream[i * 4 + 1] = (byte)(v >> 8);
                keyStream[i * 4 + 2] = (byte)(v >> 16);
                keyStream[i * 4 + 3] = (byte)(v >> 24);
            }
            // 64-bit block counter in words 8 and 9.
            state[8] = unchecked(state[8] + 1);
            if (state[8] == 0) state[9] = unchecked(state[9] + 1);
            keyStreamPos = 0;
        }

        private static void QuarterRound(uint[] x, int a, int b, int c, int d)
        {
            x[b] ^= Rotl(unchecked(x[a] + x[d]), 7);
            x[c] ^= Rotl(unchecked(x[b] + x[a]), 9);
            x[d] ^= Rotl(unchecked(x[c] + x[b]), 13);
            x[a] ^= Rotl(unchecked(x[d] + x[c]), 18);
        }

        /// <summary>
        /// Callers pass 7, 9, 13 or 18, so the shift is never 0 or 32.
        /// </summary>
        private static uint Rotl(uint v, int n) => (v << n) | (v >> (32 - n));

        public void Dispose()
        {
            // Key and key stream are zeroed so they do not stay in memory.
            Array.Clear(state, 0, state.Length);
            Array.Clear(keyStream, 0, keyStream.Length);
        }
    }
}

/*
 * Computes a polynomial rolling hash over a fixed-size window of chars, with all arithmetic
 * wrapping modulo 2^32. Initialize hashes the first window, then Roll slides it one char at a time
 * without rescanning the window.
 */
using System;
using System.Collections.Generic;

namespace talnelor.StyleCheck
{
    public sealed class ASCIIHashFunction : IRollingHashFunction<char>
    {
        public uint BasePrime { get; private set; }
        public uint WindowSize { get; private set; }

        public ASCIIHashFunction(uint basePrime, uint windowSize)
        {
            BasePrime = basePrime;
            WindowSize = windowSize;
        }

        public uint Roll(uint hash, char prev, char next)
        {
            // Subtracts prev times BasePrime^(WindowSize-1), shifts by multiplying by BasePrime,
            // then adds next. For example, with base 3, window 2 and "ab" hashed to 389, rolling
            // from 'a' to 'c' gives 3*(389-291)+99 = 393, which equals hashing "bc" directly.
            return BasePrime * (hash - Power(BasePrime, WindowSize - 1) * prev) + Power(BasePrime, 0) * next;
        }

        public uint Initialize(IList<char> list)
        {
            // The hash is only consistent with Roll when the list is exactly one window long.
            if (list.Count != WindowSize)
                throw new ArgumentException("Expected collection of size equal to WindowSize.");

            uint ret = 0;
            for (int i = 0; i < list.Count; i++)
                ret += Power(BasePrime, (uint)(WindowSize - i - 1)) * list[i];

            return ret;
        }

        /// <summary>
        /// value to the power exponent, wrapping modulo 2^32 like the hash itself.
        /// </summary>
        static uint Power(uint value, uint exponent)
        {
            uint ret = 1;
            for (uint i = 0; i < exponent; i++)
                ret *= value;
            return ret;
        }
    }
}

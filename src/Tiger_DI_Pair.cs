namespace BrainTrainer
{
    using System;

    /// <summary>
    /// Pairs a double value with an integer key.
    /// </summary>
    [Serializable]
    partial struct Tiger_DI_Pair : IComparable, IEquatable<Tiger_DI_Pair>
    {
        /// <summary>
        /// The value of the pair.
        /// </summary>
        public double m_dValue;
        /// <summary>
        /// The key of the pair.
        /// </summary>
        public int m_iKey;

        /// <summary>
        /// Initializes a new instance of the <see cref="Tiger_DI_Pair"/> struct.
        /// </summary>
        /// <param name="dValue">The value.</param>
        /// <param name="iKey">The key.</param>
        public Tiger_DI_Pair(double dValue, int iKey)
        {
            m_dValue = dValue;
            m_iKey = iKey;
        }

        /// <summary>
        /// Compares the values of two pairs.
        /// </summary>
        /// <param name="xObject">The pair to compare with.</param>
        /// <returns> true if the values are equal.</returns>
        public bool Equals(Tiger_DI_Pair xObject)
        {
            // The key is ignored, so pairs with equal values and different keys count as equal.
            return (m_dValue == xObject.m_dValue);
        }

        /// <summary>
        /// Orders by value only. A boxed non-pair throws on the cast. double.CompareTo treats NaN
        /// as equal to itself, unlike == in Equals.
        /// </summary>
        public int CompareTo(object xObject) { return m_dValue.CompareTo(((Tiger_DI_Pair)xObject).m_dValue); }
    };
}

/*
 * Wraps a fixed set of string values, with a private constructor so only instances declared here
 * exist.
 */
namespace JalviBex.Api
{
    public sealed class CosmosProduct
    {
        private readonly string _value;

        private CosmosProduct(string value)
        {
            _value = value;
        }

        /// <summary>
        /// Lets any instance be passed where a string is expected; converting a null reference
        /// throws because _value is read unchecked.
        /// </summary>
        public static implicit operator string(CosmosProduct product)
        {
            return product._value;
        }

        /// <summary>
        /// Converts to "safe".
        /// </summary>
        public static readonly CosmosProduct Safe = new CosmosProduct("safe");

    }
}

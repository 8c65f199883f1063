/*
 * Pairs a validation delegate that works on arrays of T with its message, a numeric ID and the
 * LISSResolution entries attached to it.
 */
namespace SelteRia.LISSValidation
{
    public class LISSValidator<T> : ILISSValidator
    {
        public ValidatorMethod<T> IsValidAll { get; }
        public bool IsValid(T item)
        {
            // Checks one item by wrapping it in a one-element array for IsValidAll, returning that
            // call's result and discarding the array it hands back through out.
            return IsValidAll([item], out T[] _);
        }
        public string InvalidMessage { get; }
        public int ID { get; }
        public LISSResolution<T>[] AvailableResolutions { get; }

        internal LISSValidator(ValidatorMethod<T> isValidAll, string invalidMessage, int id, LISSResolution<T>[] availableResolutions) {
            IsValidAll = isValidAll;
            InvalidMessage = invalidMessage;
            ID = id;
            AvailableResolutions = availableResolutions;
        }
    }
}

// Stand-in for Itinero's Itinero.Result<T>: a value, or an error message in its place.
using System;

namespace Itinero
{
    public class Result<T>
    {
        private readonly T _value;

        public Result(T value)
        {
            _value = value;
        }

        private Result(string errorMessage, bool isError)
        {
            ErrorMessage = errorMessage;
            IsError = isError;
        }

        public static Result<T> Error(string errorMessage) => new Result<T>(errorMessage, true);

        public bool IsError { get; }

        public string ErrorMessage { get; }

        public T Value
        {
            get
            {
                // This stub always throws InvalidOperationException; Itinero throws the exception
                // built by the error's own factory.
                if (IsError) throw new InvalidOperationException(ErrorMessage);
                return _value;
            }
        }

        public override string ToString() => IsError ? "Error: " + ErrorMessage : _value?.ToString();
    }
}

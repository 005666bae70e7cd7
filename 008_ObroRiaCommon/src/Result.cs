using System;

namespace ObroRia.Common
{
    /// <summary>What went wrong: a type, an optional sub-type and an optional message.</summary>
    public class Error
    {
        public Error(ErrorType type, ErrorSubType subType = ErrorSubType.None, string message = null)
        {
            Type = type;
            SubType = subType;
            Message = message;
        }

        public Error(ErrorType type, string message) : this(type, ErrorSubType.None, message)
        {
        }

        public ErrorType Type { get; }

        public ErrorSubType SubType { get; }

        public string Message { get; }

        public override string ToString() =>
            Message == null ? $"{Type}/{SubType}" : $"{Type}/{SubType}: {Message}";
    }

    /// <summary>The outcome of an operation: success, or failure with an Error.</summary>
    public class Result
    {
        protected Result(Error error)
        {
            Error = error;
        }

        public bool IsSuccess => Error == null;

        public Error Error { get; }

        public static Result Success() => new Result(null);

        public static Result Failure(Error error) => new Result(error);

        public static Result Failure(ErrorType type) => Failure(new Error(type));

        public static Result Failure(ErrorType type, string message) => Failure(new Error(type, ErrorSubType.None, message));

        public static Result Failure(ErrorType type, ErrorSubType subType, string message = null) => Failure(new Error(type, subType, message));

        /// <summary>Runs next only when this succeeded; otherwise passes this failure on.</summary>
        public Result Then(Func<Result> next) => IsSuccess ? next() : this;

        public Result<U> Then<U>(Func<Result<U>> next) => IsSuccess ? next() : Result<U>.Failure(Error);
    }

    /// <summary>A Result that carries a value on success.</summary>
    public class Result<T> : Result
    {
        private Result(T value, Error error) : base(error)
        {
            Value = value;
        }

        public T Value { get; }

        public static Result<T> Success(T value) => new Result<T>(value, null);

        public new static Result<T> Failure(Error error) => new Result<T>(default(T), error);

        public new static Result<T> Failure(ErrorType type) => Failure(new Error(type));

        public new static Result<T> Failure(ErrorType type, string message) => Failure(new Error(type, ErrorSubType.None, message));

        public new static Result<T> Failure(ErrorType type, ErrorSubType subType, string message = null) => Failure(new Error(type, subType, message));

        public Result<U> Map<U>(Func<T, U> map) => IsSuccess ? Result<U>.Success(map(Value)) : Result<U>.Failure(Error);

        public Result<U> Then<U>(Func<T, Result<U>> next) => IsSuccess ? next(Value) : Result<U>.Failure(Error);

        public Result Then(Func<T, Result> next) => IsSuccess ? next(Value) : this;
    }
}

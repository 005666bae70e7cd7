using System;
using System.Threading.Tasks;

namespace ObroRia.Common
{
    public static class ResultExtensions
    {
        /// <summary>Wraps a value as a successful Result.</summary>
        public static Result<T> WrapResult<T>(this T value) => Result<T>.Success(value);
    }
}

namespace ObroRia.Common.Extensions
{
    public static class ResultTaskExtensions
    {
        public static async Task<Result> Then<T>(this Task<Result<T>> task, Func<T, Result> next) => (await task.ConfigureAwait(false)).Then(next);

        public static async Task<Result<U>> Then<T, U>(this Task<Result<T>> task, Func<T, Result<U>> next) => (await task.ConfigureAwait(false)).Then(next);
    }
}

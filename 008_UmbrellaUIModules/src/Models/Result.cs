/*
 * Pairs a success flag with a value. The public constructor gives a failed Result holding
 * default(T). CreateSuccess and CreateFail are instance methods, so a Result is needed to call
 * them.
 */
namespace UmbrellaUIModules.Models;

public class Result<T>
{
    public bool IsSuccess { get; }

    public T Value { get; }

    public Result<T> CreateSuccess(T t)
    {
        return new Result<T>(true, t);
    }

    public Result<T> CreateFail()
    {
        return new Result<T>(false, default(T));
    }

    private Result(bool isSuccess, T t)
    {
        IsSuccess = isSuccess;
        Value = t;
    }

    public Result()
    {
    }
}

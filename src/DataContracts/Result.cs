/*
 * Wraps an outcome as a ResultCode with an optional message, and Result<T> adds data. Every
 * constructor chains into Result's two-argument one, so whatever is not given is null or T's
 * default, and the parameterless Result means Success.
 */
namespace SelvaRia.PublicSafety.MobileResponder.DataContracts
{
    /// <summary>
    /// Success has value 0, so default(ResultCode) is Success.
    /// </summary>
    public enum ResultCode
    {
        Success,
        DataFormatError,
        NotFound,
        AlreadyAuthenticated,
        InvalidFormData,
        InvalidRequest,
        UpdateRequired,
        InvalidCredentials
    }

    public class Result
    {
        public Result() : this(ResultCode.Success)
        {
        }

        public Result(ResultCode resultCode) : this(resultCode, null)
        {
        }

        public Result(ResultCode resultCode, string message)
        {
            ResultCode = resultCode;
            Message = message;
        }

        public ResultCode ResultCode { get; set; }

        public string Message { get; set; }
    }

    public class Result<T> : Result
    {
        public Result(ResultCode resultCode) : base(resultCode)
        {
        }

        public Result(ResultCode resultCode, T data) : this(resultCode, null, data)
        {
        }

        public Result(ResultCode resultCode, string message, T data) : base(resultCode, message)
        {
            Data = data;
        }

        public Result(T data) : this(ResultCode.Success, data)
        {
        }

        /// <summary>
        /// Carries another result's code and message on, without data.
        /// </summary>
        public Result(Result result) : base(result.ResultCode, result.Message)
        {
        }

        public T Data { get; set; }

        /// <summary>
        /// Lets code that returns Result&lt;T&gt; return a bare T: returning a Unit where
        /// Result&lt;Unit&gt; is expected yields ResultCode Success, no message and Data set to
        /// that unit.
        /// </summary>
        public static implicit operator Result<T>(T data)
        {
            return new Result<T>(data);
        }
    }
}

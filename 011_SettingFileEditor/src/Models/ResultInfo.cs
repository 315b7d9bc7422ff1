namespace SettingFileEditor.Models
{
    /// <summary>
    /// Carries a success flag and a value; a failed result holds default(T).
    /// </summary>
    public class ResultInfo<T>
    {
        internal static ResultInfo<T> CreateSuccess(T t)
        {
            return new ResultInfo<T>(true, t);
        }

        internal static ResultInfo<T> CreateFail()
        {
            return new ResultInfo<T>(false, default(T));
        }

        private ResultInfo(bool isSuccess, T t)
        {
            IsSuccess = isSuccess;
            Value = t;
        }

        public bool IsSuccess { get; }

        public T Value { get; }
    }
}

namespace alvaza.Models.Responses
{
    /// <summary>
    /// The outcome of a service call: a value on success, else the message to show.
    /// </summary>
    public class ServiceResponse<T>
    {
        public bool IsSuccessful { get; private set; }
        public T Value { get; private set; }
        public string ErrorMessage { get; private set; }

        public static ServiceResponse<T> FromSuccess(T value)
        {
            return new ServiceResponse<T> { IsSuccessful = true, Value = value };
        }

        public static ServiceResponse<T> FromError(string message)
        {
            return new ServiceResponse<T> { IsSuccessful = false, ErrorMessage = message };
        }
    }
}

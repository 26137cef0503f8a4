using System.Collections.Generic;
using System.Threading.Tasks;

namespace alvaza.Interfaces
{
    /// <summary>
    /// Calls a cloud function for the signed-in user; implemented by each platform.
    /// </summary>
    public interface IFirebaseFunctions
    {
        Task<Dictionary<string, object>> CallFunction<T>(string functionName, T data);
    }
}

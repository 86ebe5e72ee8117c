using System;
using CalleRo.PCL.Dependency;

namespace CalleRo.Host.Dependencias
{
    /// <summary>The base address of local content: the program's own folder, as a file URL.</summary>
    public class BaseUrl : IBaseUrl
    {
        public string Get() => new Uri(AppContext.BaseDirectory).AbsoluteUri;
    }
}

/*
 * Pairs a URL string with a Nome; both start null.
 */
namespace CalleRo.Domain.Entidades.NotMapped
{
    public class Download
    {
        public string URL { get; set; }
        public string Nome { get; set; }
        public Download() { }
    }
}

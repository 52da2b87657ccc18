/*
 * A notice made of a header and a message text.
 */
namespace cymedor
{
    public class Notify
    {
        public string header;
        public string message;
    }
}

/*
 * Creates one SharpDX DirectInput instance, disposes it at once, and swallows any exception.
 */
namespace DiStarter
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                new SharpDX.DirectInput.DirectInput().Dispose();
            }
            catch { }
        }
    }
}

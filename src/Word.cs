/*
 * Opens the given path with the program the system associates with it, and ignores any failure.
 */
namespace Edits
{
    class Word
    {
        public Word()
        {
        }

        public void loadit(string path)
        {
            try
            {
                System.Diagnostics.Process.Start(path);
            }
            catch { }
        }
    }
}

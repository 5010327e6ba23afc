/*
 * Carries one integer, ContinueSeconds, and nothing here bounds or validates it.
 */
namespace Model
{
    public class FaceIO
    {
        public int ContinueSeconds { get; set; }
    }
}

/*
 * Tells on which side, left or right, an image is aligned.
 */
namespace CalleRo
{
    public enum ImageAlignment
    {
        Left = 0,
        Right = 1
    }
}

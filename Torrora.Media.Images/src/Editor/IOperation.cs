/*
 * Image edit contract; Perform applies the edit and returns the result.
 */
using System.Drawing;

namespace Torrora.Media.Images.Editor
{
    public interface IOperation
    {
        System.Drawing.Image Perform();
    }
}

/*
 * Image-typed blob property; the constructor only sets Type to Image.
 */
namespace Welrodex.App.Model;

public class ImageProperty : BlobProperty
{
    public ImageProperty() => Type = PropertyType.Image;
}

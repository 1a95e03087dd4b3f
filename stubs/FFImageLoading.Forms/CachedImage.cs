// Stands in for FFImageLoading's CachedImage, ImageSourceConverter and EmbeddedResourceImageSource (assembly
// FFImageLoading.Forms): an image view that shows its Source like Xamarin.Forms' Image and keeps its list of
// transformations. A source written "resource://NAME" is the embedded resource NAME of one of the app's
// assemblies; any other text is a file name or URI, as for Xamarin.Forms.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        // The same property as Image's, declared here so that XAML converts its text with the converter below.
        public static new readonly BindableProperty SourceProperty = Image.SourceProperty;

        public static readonly BindableProperty TransformationsProperty =
            BindableProperty.Create(nameof(Transformations), typeof(List<ITransformation>), typeof(CachedImage),
                defaultValueCreator: bindable => new List<ITransformation>());

        [TypeConverter(typeof(ImageSourceConverter))]
        public new ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }

        public List<ITransformation> Transformations
        {
            get => (List<ITransformation>)GetValue(TransformationsProperty);
            set => SetValue(TransformationsProperty, value);
        }
    }

    /// <summary>Turns "resource://NAME", an image file name or a URI into an ImageSource.</summary>
    public class ImageSourceConverter : TypeConverter
    {
        const string ResourceScheme = "resource://";

        public override object ConvertFromInvariantString(string value) =>
            value != null && value.StartsWith(ResourceScheme, StringComparison.OrdinalIgnoreCase)
                ? new EmbeddedResourceImageSource(value.Substring(ResourceScheme.Length))
                : new Xamarin.Forms.ImageSourceConverter().ConvertFromInvariantString(value);
    }

    /// <summary>An image read from the manifest resource ResourceName of whichever loaded assembly holds it.</summary>
    public class EmbeddedResourceImageSource : StreamImageSource
    {
        public EmbeddedResourceImageSource(string resourceName)
        {
            ResourceName = resourceName;
            Stream = token => Task.FromResult(AppDomain.CurrentDomain.GetAssemblies()
                .Where(assembly => !assembly.IsDynamic && assembly.GetManifestResourceNames().Contains(resourceName))
                .Select(assembly => assembly.GetManifestResourceStream(resourceName))
                .FirstOrDefault());
        }

        public string ResourceName { get; }

        public override string ToString() => "resource://" + ResourceName;
    }
}

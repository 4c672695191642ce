// Stand-in for WpfAnimatedGif: the attached property that sets an Image's animated source.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WpfAnimatedGif
{
    public static class ImageBehavior
    {
        public static readonly DependencyProperty AnimatedSourceProperty = DependencyProperty.RegisterAttached(
            "AnimatedSource", typeof(ImageSource), typeof(ImageBehavior),
            new PropertyMetadata(null, (d, e) => { if (d is Image image) image.Source = (ImageSource)e.NewValue; }));


    }
}

/*
 * An annotation drawn from a DataTemplate. Its size is the desired size of a fresh copy of the
 * template content measured with unlimited space, while the annotation layer loads another copy to
 * place it.
 */
using System.Windows;

namespace C1.WPF.Chart.Annotation
{
    public class Template : AnnotationBase
    {
        // Dependency Property
        public static readonly DependencyProperty AnnoTemplateProperty =
          DependencyProperty.Register("AnnoTemplate",
            typeof(DataTemplate), typeof(Template), new PropertyMetadata((PropertyChangedCallback)null));

        public Template()
        {
        }
        public DataTemplate AnnoTemplate
        {
            get { return (DataTemplate)GetValue(AnnoTemplateProperty); }
            set { SetValue(AnnoTemplateProperty, value); }
        }

        /// <summary>
        /// LoadContent creates a new element on each call, so this measures a separate copy from
        /// the one the layer draws; without a template the base's empty size is returned.
        /// </summary>
        protected override C1.Chart._Size GetSize()
        {
            if (AnnoTemplate != null)
            {
                UIElement content = AnnoTemplate.LoadContent() as UIElement;
                content.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                var size = content.DesiredSize;
                return new C1.Chart._Size(size.Width, size.Height);
            }
            else return base.GetSize();
        }
    }
}

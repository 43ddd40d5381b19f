// Stand-in for the annotation interfaces of ComponentOne's chart core (C1.Chart.Annotation),
// read off the C1.WPF.Chart annotation classes that implement them and the AnnotationRenderer that calls them.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace C1.Chart.Annotation
{
    public interface IAnnotationBase
    {
        _Point Location { get; set; }
        AnnotationAttachment Attachment { get; }
        AnnotationPosition Position { get; }
        int SeriesIndex { get; }
        int PointIndex { get; }
        string TooltipText { get; }
        _Rect Bounds { get; }
        _Size GetSize();
        double Distance(double x, double y);
    }

    public interface IAnnotationLayer
    {
        ObservableCollection<IAnnotationBase> Annotations { get; }
    }

    public interface IText : IAnnotationBase
    {
        string Content { get; }
    }

    public interface IShape : IAnnotationBase
    {
        string Content { get; }
    }

    public interface ILine : IAnnotationBase
    {
        string Content { get; }
        _Point Start { get; }
        _Point End { get; }
    }

    public interface IPolygon : IShape
    {
        List<_Point> Points { get; }
        _Point? ContentCenter { get; set; }
    }

    public interface IImage : IAnnotationBase
    {
        object SourceImage { get; set; }
    }

    public interface IEllipse : IShape
    {
        double Width { get; }
        double Height { get; }
    }

    public interface ICircle : IShape
    {
        double Radius { get; }
    }

    public interface IRectangle : IShape
    {
        double Width { get; }
        double Height { get; }
    }

    public interface ISquare : IShape
    {
        double Length { get; }
    }
}

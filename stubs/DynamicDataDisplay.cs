// Stand-in for the DynamicDataDisplay chart library: the plotter holds its children and viewport restrictions,
// and nothing is drawn.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.ViewportRestrictions;

[assembly: XmlnsDefinition("http://research.microsoft.com/DynamicDataDisplay/1.0", "Microsoft.Research.DynamicDataDisplay")]
[assembly: XmlnsDefinition("http://research.microsoft.com/DynamicDataDisplay/1.0", "Microsoft.Research.DynamicDataDisplay.Charts")]

namespace Microsoft.Research.DynamicDataDisplay
{
    public class ChartPlotter : FrameworkElement
    {
        public FrameworkElement HorizontalAxis { get; set; }
        public Collection<UIElement> Children { get; } = new Collection<UIElement>();
        public bool LegendVisible { get; set; }
        public Viewport2D Viewport { get; } = new Viewport2D();

        /// <summary>
        /// Empty here, so nothing joins Children and nothing is drawn; DynamicDataDisplay's
        /// AddLineGraph adds a line graph to the plotter.
        /// </summary>
        public void AddLineGraph(IPointDataSource pointSource, Color lineColor, double lineThickness, string description)
        {
        }
    }

    public class Viewport2D
    {
        public Collection<IViewportRestriction> Restrictions { get; } = new Collection<IViewportRestriction>();
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Charts
{
    public class HorizontalDateTimeAxis : FrameworkElement
    {
        public double ConvertToDouble(DateTime dateTime)
        {
            return dateTime.ToOADate();
        }
    }

    public class VerticalRange : FrameworkElement
    {
        public double Value1 { get; set; }
        public double Value2 { get; set; }
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.DataSources
{
    public interface IPointDataSource
    {
    }

    public class EnumerableDataSource<T> : IPointDataSource
    {
        /// <summary>
        /// This stub ignores the data and both mappings; the library keeps them to produce the
        /// points.
        /// </summary>
        public EnumerableDataSource(IEnumerable<T> data)
        {
        }

        public void SetXMapping(Func<T, double> mapping)
        {
        }

        public void SetYMapping(Func<T, double> mapping)
        {
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.ViewportRestrictions
{
    public interface IViewportRestriction
    {
        Rect Apply(Rect oldVisible, Rect newVisible, Viewport2D viewport);
        event EventHandler Changed;
    }
}

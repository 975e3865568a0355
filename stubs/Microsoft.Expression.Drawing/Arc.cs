// Stand-in for the Blend SDK's Microsoft.Expression.Drawing (not served): the Arc shape, drawn as
// the plainest arc, a quarter pie from 12 o'clock clockwise over its Width and Height.
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/drawing", "Microsoft.Expression.Shapes")]

namespace Microsoft.Expression.Shapes
{
    public class Arc : Shape
    {
        protected override Geometry DefiningGeometry
        {
            get
            {
                Double width = Double.IsNaN(this.Width) ? 0 : this.Width;
                Double height = Double.IsNaN(this.Height) ? 0 : this.Height;
                StreamGeometry geometry = new StreamGeometry();
                using (StreamGeometryContext context = geometry.Open())
                {
                    context.BeginFigure(new Point(width / 2, height / 2), true, true);
                    context.LineTo(new Point(width / 2, 0), true, false);
                    context.ArcTo(new Point(width, height / 2), new Size(width / 2, height / 2), 0, false, SweepDirection.Clockwise, true, false);
                }
                geometry.Freeze();
                return geometry;
            }
        }
    }
}

// Stand-in for the FLIR Atlas SDK (measurements), written from this program's calls only.
// Every value is read from the image when asked, so it follows the current thermal parameters.
using System.Collections.Generic;
using System.Drawing;
using Flir.Atlas.Image.Measurements;

namespace Flir.Atlas.Image
{
    public class MeasurementCollection
    {
        private readonly ThermalImageFile file;

        internal MeasurementCollection(ThermalImageFile file)
        {
            this.file = file;
        }

        public IList<MeasurementSpot> MeasurementSpots { get; } = new List<MeasurementSpot>();
        public IList<MeasurementRectangle> MeasurementRectangles { get; } = new List<MeasurementRectangle>();

        public MeasurementSpot Add(Point point)
        {
            var spot = new MeasurementSpot(file, point);
            MeasurementSpots.Add(spot);
            return spot;
        }

        public MeasurementRectangle AddRectangle(int x, int y, int width, int height)
        {
            var rectangle = new MeasurementRectangle(file, new Rectangle(x, y, width, height));
            MeasurementRectangles.Add(rectangle);
            return rectangle;
        }

        public void Clear()
        {
            MeasurementSpots.Clear();
            MeasurementRectangles.Clear();
        }
    }
}

namespace Flir.Atlas.Image.Measurements
{
    public class MeasurementSpot
    {
        private readonly ThermalImageFile file;

        internal MeasurementSpot(ThermalImageFile file, Point point)
        {
            this.file = file;
            Point = point;
        }

        public string Name { get; set; }
        public Point Point { get; }
        public int X => Point.X;
        public int Y => Point.Y;
        public ThermalValue Value => file.GetValueAt(Point);
    }

    public class MeasurementRectangle
    {
        private readonly ThermalImageFile file;

        internal MeasurementRectangle(ThermalImageFile file, Rectangle rectangle)
        {
            this.file = file;
            Rectangle = rectangle;
        }

        public Rectangle Rectangle { get; }
        public ThermalValue Min => new ThermalValue(Scan().Min);
        public ThermalValue Max => new ThermalValue(Scan().Max);
        public ThermalValue Average => new ThermalValue(Scan().Average);
        public Point HotSpot => Scan().Hot;
        public Point ColdSpot => Scan().Cold;

        // The pixels of the rectangle that lie inside the image; the first hottest and coldest win.
        private (double Min, double Max, double Average, Point Hot, Point Cold) Scan()
        {
            Rectangle r = Rectangle.Intersect(Rectangle, new Rectangle(0, 0, file.Width, file.Height));
            double min = double.MaxValue, max = double.MinValue, sum = 0;
            Point hot = r.Location, cold = r.Location;
            for (int y = r.Top; y < r.Bottom; y++)
                for (int x = r.Left; x < r.Right; x++)
                {
                    double t = file.TemperatureAt(x, y);
                    sum += t;
                    if (t > max) { max = t; hot = new Point(x, y); }
                    if (t < min) { min = t; cold = new Point(x, y); }
                }
            return (min, max, sum / (r.Width * r.Height), hot, cold);
        }
    }
}

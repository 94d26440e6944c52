namespace TormeLia.XPlane
{
    /// <summary>
    /// Gauge manager of the X-Plane link. MainWindow only keeps a reference to one (null until
    /// set); no member of it is used.
    /// </summary>
    public class XPlaneGaugeManager
    {
    }
}

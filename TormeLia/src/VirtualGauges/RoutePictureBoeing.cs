/*
 * Draws the same heading-relative map as RoutePicture by overriding GetLiveCut with another symbol
 * set: route waypoints become outlined four-pointed stars joined by magenta legs, and the airport,
 * VOR, NDB and waypoint layers turn cyan, with VORs and NDBs outlined by a twelve-point shape
 * built around a radius-6 hexagon. Waypoint selection, the distance-and-bearing projection and the
 * traffic layer are carried over unchanged. The inherited polyPoints and this class's
 * vorPolyPoints serve as scratch vertex buffers that are rewritten for every symbol and are only
 * filled inside the static lock inherited from the base class.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace TormeLia.VirtualGauges
{
    public class RoutePictureBoeing : RoutePicture
    {
        /// <summary>
        /// Colours the current waypoint's outline and every route leg.
        /// </summary>
        protected Pen magentaPen;
        protected Font rtblipFont;
        protected Font rtlabelFont;
        /// <summary>
        /// Scratch vertex buffer for the VOR and NDB outline, replaced with a 12-slot array in the
        /// constructor.
        /// </summary>
        protected PointF[] vorPolyPoints = new PointF[4];

        /// <summary>
        /// Runs after the base constructor, so these assignments replace the base's waypoint fonts,
        /// while the airport fonts and the base pens are kept. polyPoints grows to 8 slots for the
        /// star symbol and vorPolyPoints to 12, which discards the 4-slot arrays made by the field
        /// initialisers.
        /// </summary>
        public RoutePictureBoeing()
        {
            this.rtblipFont = new Font("Arial", 14);
            this.rtlabelFont = new Font("Arial", 8);
            wpblipFont = new Font("Arial", 8);
            wplabelFont = new Font("Arial", 12);

            magentaPen = new Pen(Brushes.Magenta, 1);

            polyPoints = new PointF[8];
            vorPolyPoints = new PointF[12];
        }

        /// <summary>
        /// Same contract as the base method: it returns a new caller-owned transparent bitmap, with
        /// waypoint selection done before the lock and all drawing inside it.
        /// </summary>
        public override Bitmap GetLiveCut(FlightPlan route, GeoLocation userLoc, SimFacilitiesList facList, String curWpName, int width, int height)
        {
            // Same scale as the base class: half the width spans MapZoom nautical miles.
            PixelFactor = (width * 0.5) / route.MapZoom;

            List<GeoLocation> renderPts = new List<GeoLocation>();
            List<int> renderIdx = new List<int>();

            for (int w = 0; w < route.waypoints.Count; w++)
            {

                GeoLocation GL = route.waypoints[w];

                // The colour scheme is inverted from the base class: the current waypoint is
                // magenta and all others are white, again written onto the route's own GeoLocation
                // objects.
                if (GL.Icao.Equals(curWpName))
                {
                    GL.myPen = magentaPen;
                    GL.myBrush = Brushes.Magenta;
                }
                else
                {
                    GL.myPen = whitePen;
                    GL.myBrush = Brushes.White;
                }
                Double curNMdist = (GeoCalc.distanceFeet(userLoc, GL) / Definitions.NmInFeet);          //distance between wpt and us (in NM)
                // Selection matches the base class: in-range or current waypoints plus both
                // neighbours, in ascending index order and without duplicates.
                if ((curNMdist <= route.MapZoom) || (GL.Icao.Equals(curWpName)))
                {
                    if (w > 0)
                    {
                        if (!renderIdx.Contains(w - 1))
                        {
                            renderPts.Add(route.waypoints[w - 1]);
                            renderIdx.Add(w - 1);
                        }
                    }
                    if (!renderIdx.Contains(w))
                    {
                        renderPts.Add(GL);
                        renderIdx.Add(w);
                    }
                    if (w < (route.waypoints.Count - 1))
                    {
                        if (!renderIdx.Contains(w + 1))
                        {
                            renderPts.Add(route.waypoints[w + 1]);
                            renderIdx.Add(w + 1);
                        }
                    }
                }
            }
            Bitmap myMapBitmap = null;
            // Besides serialising the drawing, the lock keeps concurrent calls on one instance
            // from interleaving their writes to polyPoints and vorPolyPoints, which every symbol
            // below rewrites.
            lock (locker)
            { 
                myMapBitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                using (Graphics MyMapGraphics = Graphics.FromImage(myMapBitmap))
                {
                    MyMapGraphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    MyMapGraphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                    MyMapGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

                    using (var brs = new SolidBrush(Color.Transparent))
                    {
                        MyMapGraphics.FillRectangle(brs, 0, 0, myMapBitmap.Width, myMapBitmap.Height);
                    }

                    PointF oldPt = new Point(-1, -1);
                    PointF newPt = new Point(-1, -1);

                    int ptPos = 0;
                    foreach (GeoLocation myGL in renderPts)
                    {
                       // As in the base class, this is true only when this entry's route index is
                       // one more than the previous entry's, so gaps in the selection leave no
                       // leg.
                       bool adjacent = ptPos > 0 && renderIdx[ptPos] == renderIdx[ptPos - 1] + 1;
                       ptPos++;
                       double curNMdist = (GeoCalc.distanceFeet(userLoc, myGL) / Definitions.NmInFeet) * PixelFactor;
                       double curDegree = GeoCalc.degreeBearing(userLoc, myGL);
                       curDegree = GeoCalc.DegreesToRadians(GeoCalc.GetAngleBetween(userLoc.Heading, curDegree));

                       // Angle 0 maps straight up and angles grow clockwise; curNMdist is already
                       // in pixels.
                       int X = Convert.ToInt32((myMapBitmap.Width / 2) + ((Math.Sin(curDegree) * curNMdist)));
                       int Y = Convert.ToInt32((myMapBitmap.Height / 2) - ((Math.Cos(curDegree) * curNMdist)));


                        newPt.X = X;
                        newPt.Y = Y;

                        // The eight vertices alternate 10 px tips on the four axes with 2 px inner
                        // corners on the diagonals, giving a four-pointed star 20 px across.
                        // Example: at (100,100) they are (100,90), (102,98), (110,100), (102,102),
                        // (100,110), (98,102), (90,100) and (98,98).
                        int xx = X;
                        int yy = Y - 10;
                        polyPoints[0] = new PointF(xx, yy);
                        xx = X + 2;
                        yy = Y - 2;
                        polyPoints[1] = new PointF(xx, yy);
                        xx = X + 10;
                        yy = Y;
                        polyPoints[2] = new PointF(xx, yy);
                        xx = X + 2;
                        yy = Y + 2;
                        polyPoints[3] = new PointF(xx, yy);
                        xx = X ;
                        yy = Y + 10;
                        polyPoints[4] = new PointF(xx, yy);
                        xx = X - 2;
                        yy = Y + 2;
                        polyPoints[5] = new PointF(xx, yy);
                        xx = X - 10;
                        yy = Y;
                        polyPoints[6] = new PointF(xx, yy);
                        xx = X - 2;
                        yy = Y - 2;
                        polyPoints[7] = new PointF(xx, yy);

                        // The outline uses the waypoint's own pen: magenta for the current
                        // waypoint and white otherwise.
                        MyMapGraphics.DrawPolygon(myGL.myPen, polyPoints);

                        // A leg is drawn only between route neighbours, so none before the first
                        // waypoint, also where one of them lies off the bitmap.
                        if (adjacent)
                        {
                            // Unlike in the base class, every leg is magenta, whatever colour its
                            // end waypoint has.
                            MyMapGraphics.DrawLine(magentaPen, oldPt, newPt);
                        }
                        // Updated for every point, joined or not, so a leg always starts at the
                        // preceding entry.
                        oldPt.X = newPt.X;
                        oldPt.Y = newPt.Y;

                        // Only the star marks the position; the name is written 15 px to its right
                        // in the 8 pt route label font with the waypoint's brush.
                        MyMapGraphics.DrawString(myGL.Icao, rtlabelFont, myGL.myBrush, (float)(X+15), (float)(Y-10));
                    }
                    LVarValue lv;
                    // Each overlay appears only when its local variable is cached and equals
                    // exactly 1. Airports are drawn as a cyan circle glyph, and any with an empty
                    // icao is skipped.
                    if (SimVarCache.LocalVariables.TryGetValue("(L:AaoMfdShowApts)", out lv) && lv.dVal == 1)
                    {
                        foreach (SimFacility apt in facList.apts.Values)
                        {
                            if (apt.icao != String.Empty)
                            {
                                // Airport positions use the same distance-and-bearing projection
                                // as the route points.
                                Double curNMdist = (GeoCalc.distanceFeet(userLoc, apt.loc) / Definitions.NmInFeet) * PixelFactor;
                                Double curDegree = GeoCalc.degreeBearing(userLoc, apt.loc);
                                curDegree = GeoCalc.DegreesToRadians(GeoCalc.GetAngleBetween(userLoc.Heading, curDegree));

                                int X = Convert.ToInt32((myMapBitmap.Width / 2) + ((Math.Sin(curDegree) * curNMdist)));
                                int Y = Convert.ToInt32((myMapBitmap.Height / 2) - ((Math.Cos(curDegree) * curNMdist)));
                                MyMapGraphics.DrawString("○", aptblipFont, Brushes.Cyan, (float)(X - 12), (float)(Y - 10));
                                MyMapGraphics.DrawString(apt.icao, aptlabelFont, Brushes.Cyan, (float)(X + 10), (float)(Y - 5));
                            }
                        }
                    }
                    if (SimVarCache.LocalVariables.TryGetValue("(L:AaoMfdShowVors)", out lv) && lv.dVal == 1)
                    {
                        foreach (SimFacility vor in facList.vors.Values)
                        {
                            Double curNMdist = (GeoCalc.distanceFeet(userLoc, vor.loc) / Definitions.NmInFeet) * PixelFactor;
                            Double curDegree = GeoCalc.degreeBearing(userLoc, vor.loc);
                            curDegree = GeoCalc.DegreesToRadians(GeoCalc.GetAngleBetween(userLoc.Heading, curDegree));

                            int X = Convert.ToInt32((myMapBitmap.Width / 2) + ((Math.Sin(curDegree) * curNMdist)));
                            int Y = Convert.ToInt32((myMapBitmap.Height / 2) - ((Math.Cos(curDegree) * curNMdist)));

                            // Vertices 0, 1, 4, 5, 8 and 9 lie on a hexagon of radius 6 at 0°,
                            // 60°, 120°, 180°, 240° and 300°, each rounded to whole pixels by
                            // Convert.ToInt32, and because screen Y grows downwards the angles run
                            // clockwise. Example with the centre at (0,0): 0° gives (6,0), and 60°
                            // gives (3,5) since 6·sin 60° is about 5.2.
                            int r = 6;
                            int ii = 0;
                            int xxx = X + Convert.ToInt32(r * Math.Cos((ii * 60) * Math.PI / 180));
                            int yyy = Y + Convert.ToInt32(r * Math.Sin((ii * 60) * Math.PI / 180));
                            vorPolyPoints[0] = new PointF(xxx, yyy);
                            ii = 1;
                            xxx = X + Convert.ToInt32(r * Math.Cos((ii * 60) * Math.PI / 180));
                            yyy = Y + Convert.ToInt32(r * Math.Sin((ii * 60) * Math.PI / 180));
                            vorPolyPoints[1] = new PointF(xxx, yyy);

                            // Between the 60° and 120° vertices, two extra points push a tab
                            // outwards: from (3,5) down 6 to (3,11), then left 6 to (-3,11),
                            // before the 120° vertex at (-3,5).
                            xxx = (xxx);
                            yyy = (yyy) + 6;
                            vorPolyPoints[2] = new PointF(xxx, yyy);

                            xxx = (xxx) - 6;
                            yyy = (yyy);
                            vorPolyPoints[3] = new PointF(xxx, yyy);

                            // For a centre at (0,0), the 120° and 180° vertices come out as (-3,5)
                            // and (-6,0).
                            ii = 2;
                            xxx = X + Convert.ToInt32(r * Math.Cos((ii * 60) * Math.PI / 180));
                            yyy = Y + Convert.ToInt32(r * Math.Sin((ii * 60) * Math.PI / 180));
                            vorPolyPoints[4] = new PointF(xxx, yyy);

                            ii = 3;
                            xxx = X + Convert.ToInt32(r * Math.Cos((ii * 60) * Math.PI / 180));
                            yyy = Y + Convert.ToInt32(r * Math.Sin((ii * 60) * Math.PI / 180));
                            vorPolyPoints[5] = new PointF(xxx, yyy);

                            // This is the second tab, on the edge from 180° to 240°: (-6,0) moves
                            // to (-11,-3), then to (-8,-8), before the 240° vertex at (-3,-5).
                            xxx = (xxx) - 5;
                            yyy = (yyy) - 3;
                            vorPolyPoints[6] = new PointF(xxx, yyy);

                            xxx = (xxx) + 3;
                            yyy = (yyy) - 5;
                            vorPolyPoints[7] = new PointF(xxx, yyy);

                            ii = 4;
                            xxx = X + Convert.ToInt32(r * Math.Cos((ii * 60) * Math.PI / 180));
                            yyy = Y + Convert.ToInt32(r * Math.Sin((ii * 60) * Math.PI / 180));
                            vorPolyPoints[8] = new PointF(xxx, yyy);

                            // The 300° vertex is (3,-5), and the last two points (8,-8) and
                            // (11,-3) form the third tab before DrawPolygon closes the shape back
                            // to (6,0). The result is a hexagon with a tab on every other edge.
                            ii = 5;
                            xxx = X + Convert.ToInt32(r * Math.Cos((ii * 60) * Math.PI / 180));
                            yyy = Y + Convert.ToInt32(r * Math.Sin((ii * 60) * Math.PI / 180));
                            vorPolyPoints[9] = new PointF(xxx, yyy);

                            xxx = (xxx) + 5;
                            yyy = (yyy) - 3;
                            vorPolyPoints[10] = new PointF(xxx, yyy);

                            xxx = (xxx) + 3;
                            yyy = (yyy) + 5;
                            vorPolyPoints[11] = new PointF(xxx, yyy);

                            // The twelve points are drawn as one closed outline in the stock cyan
                            // pen, then an open circle glyph is written over it and the name
                            // beside it.
                            MyMapGraphics.DrawPolygon(Pens.Cyan, vorPolyPoints);
                            MyMapGraphics.DrawString("○", wpblipFont, Brushes.Cyan, (float)(X - 7), (float)(Y - 10));
                            MyMapGraphics.DrawString(vor.icao, wpblipFont, Brushes.Cyan, (float)(X + 15), (float)(Y - 10));
                        }
                    }
                    if (SimVarCache.LocalVariables.TryGetValue("(L:AaoMfdShowNdbs)", out lv) && lv.dVal == 1)
                    {
                        foreach (SimFacility ndb in facList.ndbs.Values)
                        {
                            Double curNMdist = (GeoCalc.distanceFeet(userLoc, ndb.loc) / Definitions.NmInFeet) * PixelFactor;
                            Double curDegree = GeoCalc.degreeBearing(userLoc, ndb.loc);
                            curDegree = GeoCalc.DegreesToRadians(GeoCalc.GetAngleBetween(userLoc.Heading, curDegree));

                            int X = Convert.ToInt32((myMapBitmap.Width / 2) + ((Math.Sin(curDegree) * curNMdist)));
                            int Y = Convert.ToInt32((myMapBitmap.Height / 2) - ((Math.Cos(curDegree) * curNMdist)));

                            // NDBs reuse the same twelve-point outline as VORs, rebuilt into the
                            // same vorPolyPoints buffer for each beacon; unlike VORs they get no
                            // centre glyph, only the name.
                            int r = 6;
                            int ii = 0;
                            int xxx = X + Convert.ToInt32(r * Math.Cos((ii * 60) * Math.PI / 180));
                            int yyy = Y + Convert.ToInt32(r * Math.Sin((ii * 60) * Math.PI / 180));
                            vorPolyPoints[0] = new PointF(xxx, yyy);
                            ii = 1;
                            xxx = X + Convert.ToInt32(r * Math.Cos((ii * 60) * Math.PI / 180));
                            yyy = Y + Convert.ToInt32(r * Math.Sin((ii * 60) * Math.PI / 180));
                            vorPolyPoints[1] = new PointF(xxx, yyy);

                            xxx = (xxx);
                            yyy = (yyy) + 6;
                            vorPolyPoints[2] = new PointF(xxx, yyy);

                            xxx = (xxx) - 6;
                            yyy = (yyy);
                            vorPolyPoints[3] = new PointF(xxx, yyy);

                            ii = 2;
                            xxx = X + Convert.ToInt32(r * Math.Cos((ii * 60) * Math.PI / 180));
                            yyy = Y + Convert.ToInt32(r * Math.Sin((ii * 60) * Math.PI / 180));
                            vorPolyPoints[4] = new PointF(xxx, yyy);

                            ii = 3;
                            xxx = X + Convert.ToInt32(r * Math.Cos((ii * 60) * Math.PI / 180));
                            yyy = Y + Convert.ToInt32(r * Math.Sin((ii * 60) * Math.PI / 180));
                            vorPolyPoints[5] = new PointF(xxx, yyy);

                            xxx = (xxx) - 5;
                            yyy = (yyy) - 3;
                            vorPolyPoints[6] = new PointF(xxx, yyy);

                            xxx = (xxx) + 3;
                            yyy = (yyy) - 5;
                            vorPolyPoints[7] = new PointF(xxx, yyy);

                            ii = 4;
                            xxx = X + Convert.ToInt32(r * Math.Cos((ii * 60) * Math.PI / 180));
                            yyy = Y + Convert.ToInt32(r * Math.Sin((ii * 60) * Math.PI / 180));
                            vorPolyPoints[8] = new PointF(xxx, yyy);

                            ii = 5;
                            xxx = X + Convert.ToInt32(r * Math.Cos((ii * 60) * Math.PI / 180));
                            yyy = Y + Convert.ToInt32(r * Math.Sin((ii * 60) * Math.PI / 180));
                            vorPolyPoints[9] = new PointF(xxx, yyy);

                            xxx = (xxx) + 5;
                            yyy = (yyy) - 3;
                            vorPolyPoints[10] = new PointF(xxx, yyy);

                            xxx = (xxx) + 3;
                            yyy = (yyy) + 5;
                            vorPolyPoints[11] = new PointF(xxx, yyy);


                            MyMapGraphics.DrawPolygon(Pens.Cyan, vorPolyPoints);
                            MyMapGraphics.DrawString(ndb.icao, wpblipFont, Brushes.Cyan, (float)(X + 15), (float)(Y - 10));
                        }
                    }

                    if (SimVarCache.LocalVariables.TryGetValue("(L:AaoMfdShowWaypoints)", out lv) && lv.dVal == 1)
                    {
                        foreach (SimFacility wpt in facList.wpts.Values)
                        {
                            Double curNMdist = (GeoCalc.distanceFeet(userLoc, wpt.loc) / Definitions.NmInFeet) * PixelFactor;
                            Double curDegree = GeoCalc.degreeBearing(userLoc, wpt.loc);
                            curDegree = GeoCalc.DegreesToRadians(GeoCalc.GetAngleBetween(userLoc.Heading, curDegree));

                            int X = Convert.ToInt32((myMapBitmap.Width / 2) + ((Math.Sin(curDegree) * curNMdist)));
                            int Y = Convert.ToInt32((myMapBitmap.Height / 2) - ((Math.Cos(curDegree) * curNMdist)));
                            // Waypoints are drawn as a cyan triangle glyph with the name 10 px to
                            // its right.
                            MyMapGraphics.DrawString("△", wpblipFont, Brushes.Cyan, (float)(X - 12), (float)(Y - 10));
                            MyMapGraphics.DrawString(wpt.icao, wpblipFont, Brushes.Cyan, (float)(X + 10), (float)(Y - 10));
                        }
                    }

                    // Traffic is drawn exactly as in the base class: only aircraft less than 10000
                    // apart in altitude are shown, coloured by GetTCAS and labelled with the
                    // relative altitude in hundreds.
                    if (SimVarCache.LocalVariables.TryGetValue("(L:AaoMfdShowTcas)", out lv) && lv.dVal == 1)
                    {
                        foreach (SimAircraft acft in facList.acft.Values)
                        {
                            Double deltaAlt = Math.Abs(userLoc.Altitude - acft.loc.Altitude);
                            Double curNMdist = GeoCalc.distanceFeet(userLoc, acft.loc) / Definitions.NmInFeet;

                            if (deltaAlt < 10000)
                            {
                                Double curMapNMdist = curNMdist * PixelFactor;
                                Double curDegree = GeoCalc.degreeBearing(userLoc, acft.loc);
                                curDegree = GeoCalc.DegreesToRadians(GeoCalc.GetAngleBetween(userLoc.Heading, curDegree));

                                int X = Convert.ToInt32((myMapBitmap.Width / 2) + ((Math.Sin(curDegree) * curMapNMdist)));
                                int Y = Convert.ToInt32((myMapBitmap.Height / 2) - ((Math.Cos(curDegree) * curMapNMdist)));

                                String upDown = String.Empty;
                                // Arrows appear only beyond ±100 vertical speed, and values in
                                // between show none.
                                if (acft.loc.VerticalSpeed < -100)
                                {
                                    upDown = "↓";
                                }
                                else if (acft.loc.VerticalSpeed > 100)
                                {
                                    upDown = "↑";
                                }
                                TCASRES tcas = GeoCalc.GetTCAS(userLoc, acft.loc);
                                if (tcas == TCASRES.TA)
                                {
                                    MyMapGraphics.DrawString("⬤", wpblipFont, Brushes.Yellow, (float)(X - 12), (float)(Y - 10));
                                    // Example label: a descending aircraft 800 below the user
                                    // shows ↓-8.
                                    MyMapGraphics.DrawString(upDown + ((acft.loc.Altitude - userLoc.Altitude) / 100).ToString("F0"), aptlabelFont, Brushes.Yellow, (float)(X - 10), (float)(Y + 10));
                                }
                                else if (tcas == TCASRES.RA)
                                {
                                    MyMapGraphics.DrawString("◆", wpblipFont, Brushes.Red, (float)(X - 12), (float)(Y - 10));
                                    MyMapGraphics.DrawString(upDown + ((acft.loc.Altitude - userLoc.Altitude) / 100).ToString("F0"), aptlabelFont, Brushes.Red, (float)(X - 10), (float)(Y + 10));
                                }
                                else
                                {
                                    MyMapGraphics.DrawString("◇", wpblipFont, Brushes.White, (float)(X - 12), (float)(Y - 10));
                                    MyMapGraphics.DrawString(upDown + ((acft.loc.Altitude - userLoc.Altitude) / 100).ToString("F0"), aptlabelFont, Brushes.White, (float)(X - 10), (float)(Y + 10));
                                }
                            }
                        }
                    }
                }
            }
            // Returned after the Graphics is disposed and the lock is released; disposing the
            // bitmap is left to the caller.
            return myMapBitmap;
        }
    }
}

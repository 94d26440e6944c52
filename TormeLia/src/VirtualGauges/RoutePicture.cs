/*
 * Renders a map into a new transparent 32-bit ARGB bitmap centred on the user's position and
 * rotated by the user's heading. GetLiveCut first picks the route waypoints near the user,
 * together with their neighbours, then places every point by its distance and bearing from the
 * user and joins consecutive route legs. Over that it can draw airports, VORs, NDBs, waypoints and
 * traffic from facList, each layer only when its simulator local variable reads 1. Pens, fonts and
 * the PixelFactor scale are instance state reused across calls, and RoutePictureBoeing overrides
 * GetLiveCut to draw the same data with other symbols.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace TormeLia.VirtualGauges
{
    public class RoutePicture
    {
        protected Font wpblipFont;
        protected Font wplabelFont;
        protected Font aptblipFont;
        protected Font aptlabelFont;
        protected Pen greenPen;
        protected Pen whitePen;
        protected Pen bluePen;
        public GeoLocation centerPoint;
        /// <summary>
        /// Pixels per nautical mile. GetLiveCut recomputes it on every call before taking the lock,
        /// so after a call it holds that call's scale.
        /// </summary>
        public double PixelFactor;

        protected PointF[] polyPoints = new PointF[4];

        /// <summary>
        /// Static, so one lock is shared by every RoutePicture and RoutePictureBoeing instance:
        /// bitmap creation and all drawing run one call at a time across them, while waypoint
        /// selection runs outside it.
        /// </summary>
        protected static object locker = new object();
        /// <summary>
        /// Builds the fonts and pens once per instance for reuse by every GetLiveCut call;
        /// RoutePictureBoeing's constructor runs after this one and replaces some of them.
        /// </summary>
        public RoutePicture()
        {
            wpblipFont = new Font("Arial", 10);
            wplabelFont = new Font("Arial", 10);
            aptblipFont = new Font("Arial", 11);
            aptlabelFont = new Font("Arial", 8);

            greenPen = new Pen(Brushes.LawnGreen, 1);
            whitePen = new Pen(Brushes.White, 1);
            bluePen = new Pen(Brushes.LightBlue, 1);
        }


        /// <summary>
        /// Returns a new transparent bitmap of width by height that the caller owns. Symbols are
        /// drawn at their projected position whether or not it falls inside the bitmap, and GDI+
        /// clips whatever lies outside.
        /// </summary>
        public virtual Bitmap GetLiveCut(FlightPlan route, GeoLocation userLoc,  SimFacilitiesList facList, String curWpName, int width, int height)
        {
            // Half the width spans MapZoom nautical miles. Example: width 400 and MapZoom 20 give
            // 10 px per NM, so a point 20 NM abeam lands 200 px from centre, on the left or right
            // edge.
            PixelFactor = (width * 0.5) / route.MapZoom;

            List<GeoLocation> renderPts = new List<GeoLocation>();
            List<int> renderIdx = new List<int>();

            // Builds renderPts and the parallel renderIdx of route indices: every waypoint within
            // MapZoom NM, or named curWpName, is taken together with its previous and next route
            // waypoint, so legs crossing into range are drawn. Because w only grows, indices are
            // added in ascending order, and the Contains checks keep each index once. Example:
            // with waypoints 2 and 6 in range in an 8-point route, renderIdx becomes 1,2,3,5,6,7.
            for (int w = 0; w < route.waypoints.Count; w++)
            {
                
                GeoLocation GL = route.waypoints[w];

                // The pen and brush are stored on the route's own GeoLocation objects, so the
                // colours stay on them after the call. The comparison is exact and case-sensitive,
                // and several waypoints sharing the name all turn white.
                if (GL.Icao.Equals(curWpName))
                {
                    GL.myPen = whitePen;
                    GL.myBrush = Brushes.White;
                }
                else
                {
                    GL.myPen = greenPen;
                    GL.myBrush = Brushes.LawnGreen;
                }
                Double curNMdist = (GeoCalc.distanceFeet(userLoc, GL) / Definitions.NmInFeet);          //distance between wpt and us (in NM)
                // The current waypoint qualifies at any distance, so it and its neighbours are
                // drawn even when they lie beyond the map range.
                if ((curNMdist <= route.MapZoom) || (GL.Icao.Equals(curWpName)))
                {
                    if (w > 0)
                    {
                       if ( !renderIdx.Contains(w - 1))
                        {                        
                            renderPts.Add(route.waypoints[w - 1]);
                            renderIdx.Add(w - 1);
                        }
                    }
                    if ( !renderIdx.Contains(w))
                    {
                        renderPts.Add(GL);
                        renderIdx.Add(w);
                    }
                    if (w < (route.waypoints.Count-1))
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
            lock (locker)
            {
                // Format32bppArgb keeps an alpha channel, so pixels that nothing is drawn on can
                // stay transparent.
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

                    // A leg is drawn only between route neighbours, also where one of them lies
                    // off the bitmap.
                    PointF oldPt = new Point(-1, -1);
                    PointF newPt = new Point(-1, -1);

                    int ptPos = 0;
                    foreach (GeoLocation myGL in renderPts)
                    {
                        // Computed before ptPos advances: true only when this point's route index
                        // directly follows the previous entry's. With renderIdx 1,2,3,5,6,7, no
                        // leg joins 3 to 5 because waypoint 4 was not selected.
                        bool adjacent = ptPos > 0 && renderIdx[ptPos] == renderIdx[ptPos - 1] + 1;
                        ptPos++;
                        // Distance in nautical miles, scaled to pixels from the bitmap centre.
                        double curNMdist = (GeoCalc.distanceFeet(userLoc, myGL) / Definitions.NmInFeet) * PixelFactor;
                        double curDegree = GeoCalc.degreeBearing(userLoc, myGL);
                        // The bearing to the point is taken relative to the user's heading and
                        // converted to radians for Math.Sin and Math.Cos.
                        curDegree = GeoCalc.DegreesToRadians(GeoCalc.GetAngleBetween(userLoc.Heading, curDegree));

                        // Polar to screen coordinates, with angle 0 straight up and angles growing
                        // clockwise because screen Y grows downwards. Example: on a 400×400
                        // bitmap, a point 10 px away at π/2 lands at (210, 200), and at 0 it lands
                        // at (200, 190).
                        int X = Convert.ToInt32((myMapBitmap.Width / 2) + ((Math.Sin(curDegree) * curNMdist)));
                        int Y = Convert.ToInt32((myMapBitmap.Height / 2) - ((Math.Cos(curDegree) * curNMdist)));


                        using (SolidBrush linePenBrush = new SolidBrush(Color.Green))
                        {
                            newPt.X = X;
                            newPt.Y = Y;

                            if (adjacent)
                            {
                                // Each leg uses the pen of the point it ends at, so the leg into
                                // the current waypoint is white.
                                MyMapGraphics.DrawLine(myGL.myPen, oldPt, newPt);
                            }
                            // oldPt is updated for every point, joined or not, so the next leg
                            // always starts at the previous entry.
                            oldPt.X = newPt.X;
                            oldPt.Y = newPt.Y;
                        }
                        // The glyph is offset up and left to sit roughly centred on the point, and
                        // the name is written 15 px to its right.
                        MyMapGraphics.DrawString("◇", wpblipFont, myGL.myBrush, (float)(X - 12), (float)(Y - 10));
                        MyMapGraphics.DrawString(myGL.Icao, wpblipFont, myGL.myBrush, (float)(X + 15), (float)(Y - 10));
                    }

                    LVarValue lv;
                    // Each overlay layer is shown only when its local variable is cached and
                    // equals exactly 1; a missing entry hides it just as 0 does.
                    if (SimVarCache.LocalVariables.TryGetValue("(L:AaoMfdShowApts)", out lv) && lv.dVal == 1)
                    {
                        foreach (SimFacility apt in facList.apts.Values)
                        {
                            // Only airports are skipped when their icao is empty; the VOR, NDB and
                            // waypoint layers draw every entry.
                            if (apt.icao != String.Empty)
                            {
                                Double curNMdist = (GeoCalc.distanceFeet(userLoc, apt.loc) / Definitions.NmInFeet) * PixelFactor;
                                Double curDegree = GeoCalc.degreeBearing(userLoc, apt.loc);
                                curDegree = GeoCalc.DegreesToRadians(GeoCalc.GetAngleBetween(userLoc.Heading, curDegree));

                                int X = Convert.ToInt32((myMapBitmap.Width / 2) + ((Math.Sin(curDegree) * curNMdist)));
                                int Y = Convert.ToInt32((myMapBitmap.Height / 2) - ((Math.Cos(curDegree) * curNMdist)));
                                MyMapGraphics.DrawString("✳", aptblipFont, Brushes.Magenta, (float)(X - 12), (float)(Y - 10));
                                MyMapGraphics.DrawString(apt.icao, aptlabelFont, Brushes.Magenta, (float)(X + 10), (float)(Y - 5));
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
                            MyMapGraphics.DrawString("○", wpblipFont, Brushes.Magenta, (float)(X - 10), (float)(Y - 10));
                            MyMapGraphics.DrawString(vor.icao, aptlabelFont, Brushes.Magenta, (float)(X + 5), (float)(Y - 5));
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
                            MyMapGraphics.DrawString("△", wpblipFont, Brushes.Magenta, (float)(X - 10), (float)(Y - 10));
                            MyMapGraphics.DrawString(ndb.icao, aptlabelFont, Brushes.Magenta, (float)(X + 10), (float)(Y - 10));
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
                            MyMapGraphics.DrawString("◇", wpblipFont, Brushes.Magenta, (float)(X - 12), (float)(Y - 10));
                            MyMapGraphics.DrawString(wpt.icao, aptlabelFont, Brushes.Magenta, (float)(X + 10), (float)(Y - 8));
                        }
                    }

                    if (SimVarCache.LocalVariables.TryGetValue("(L:AaoMfdShowTcas)", out lv) && lv.dVal == 1)
                    {
                        foreach (SimAircraft acft in facList.acft.Values)
                        {
                            // Aircraft are drawn only when they are less than 10000 apart from the
                            // user in Altitude; horizontal distance does not filter them, apart
                            // from the bitmap's clipping.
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
                                // The thresholds are strict: a vertical speed from -100 to 100
                                // inclusive gets no arrow.
                                if (acft.loc.VerticalSpeed < -100)
                                {
                                    upDown = "↓";
                                }
                                else if (acft.loc.VerticalSpeed > 100)
                                {
                                    upDown = "↑";
                                }
                                // The symbol colour follows GetTCAS: a yellow filled circle for
                                // TA, a red diamond for RA, and a white outline diamond otherwise.
                                TCASRES tcas = GeoCalc.GetTCAS(userLoc, acft.loc);
                                if (tcas == TCASRES.TA)
                                {
                                    MyMapGraphics.DrawString("⬤", wpblipFont, Brushes.Yellow, (float)(X - 12), (float)(Y - 10));
                                    // The label is the relative altitude in hundreds with no
                                    // decimals. Example: a climbing aircraft 2500 above the user
                                    // shows ↑25, and one 1200 below shows -12 after its arrow.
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

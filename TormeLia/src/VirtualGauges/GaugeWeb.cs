/*
 * Holds the data objects that carry virtual gauge state out as JSON text and bring mouse events
 * and responses back, plus a short-lived cache of simulator facilities. A WebImageItem describes
 * one gauge image along with the gauge rectangle taken from a DesktopFipDef, and owns a
 * WebUpdateItem. That item's Update methods set its position, rotation, mask and text fields, and
 * GetJSON serialises them. Image data travels as Base64 PNG text or as the marker strings
 * "mousearea" and "input". SimFacilitiesList drops any entry whose Expired flag shows no Update
 * within the last two seconds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace TormeLia.VirtualGauges
{
    public class WebUpdateItem
    {
        public int gaugeIdx;
        public int imgIdx;
        public int posX;
        public int posY;
        public int sizeX;
        public int sizeY;
        public double rotation;
        public int rotX;
        public int rotY;
        public int maskPosX;
        public int maskPosY;
        public int maskSizeX;
        public int maskSizeY;

        public string gaugeText = "";
        public string textFont = "";
        public string textColor = "";
        public bool isBold;
        public bool isItalic;
        public int textSize;
        public string textAlign = "";
        public string verticalTextAlign = "";

        public bool isVisible;
        public string base64 = "";
        public string redirect = "";
        /// <summary>
        /// Holds the gauge rectangle; GetJSON writes only gauW and gauH.
        /// </summary>
        public int gauX;
        public int gauY;
        public int gauW;
        public int gauH;
        /// <summary>
        /// gaugeviz inverts this flag: false gives "1" and true gives "0".
        /// </summary>
        public bool gaugeInVisible;

        /// <summary>
        /// Leaves every position, size and text field at its default until one of the Update
        /// methods runs.
        /// </summary>
        public WebUpdateItem(int gaugeIdx,
                             int imgIdx)
        {
            this.gaugeIdx = gaugeIdx;
            this.imgIdx = imgIdx;
            this.gaugeText = "";
            this.textFont = "";
            
        }

        /// <summary>
        /// Every Update method also writes isVisible, so whichever one is called last decides the
        /// "visible" value in the JSON.
        /// </summary>
        public void UpdateBase(int posX,
                               int posY,
                               int sizeX,
                               int sizeY,
                               bool isVisible)
        {
            this.posX = posX;
            this.posY = posY;
            this.sizeX = sizeX;
            this.sizeY = sizeY;
            this.isVisible = isVisible;
        }

        /// <summary>
        /// Also copies the gauge rectangle from def, converted to whole numbers by Convert.ToInt32.
        /// </summary>
        public void UpdateBase(int posX,
                               int posY,
                               int sizeX,
                               int sizeY,
                               bool isVisible,
                               DesktopFipDef def)
        {
            this.posX = posX;
            this.posY = posY;
            this.sizeX = sizeX;
            this.sizeY = sizeY;
            this.isVisible = isVisible;

            this.gauX = Convert.ToInt32(def.xPos);
            this.gauY = Convert.ToInt32(def.yPos);
            this.gauW = Convert.ToInt32(def.xSize);
            this.gauH = Convert.ToInt32(def.ySize);
            
        }

        public void UpdateRotation(double rotation,
                                   int rotX,
                                   int rotY,
                                   bool isVisible)
        {
            this.rotation = rotation;
            this.rotX = rotX;
            this.rotY = rotY;
            this.isVisible = isVisible;
        }

        public void UpdateMask(int maskPosX,
                               int maskPosY,
                               int maskSizeX,
                               int maskSizeY,
                               bool isVisible)
        {
            this.maskPosX = maskPosX;
            this.maskPosY = maskPosY;
            this.maskSizeX = maskSizeX;
            this.maskSizeY = maskSizeY;
            this.isVisible = isVisible;
        }

        public void UpdateText(string text,
                               string font,
                               int size,
                               string align,
                               string vertical,
                               string color, 
                               bool bold,
                               bool italic,
                               bool isVisible)
        {
            this.gaugeText = text;
            this.textFont = font;
            this.textColor = color;
            this.textSize = size;
            this.isBold = bold;
            this.isItalic = italic;
            // Alignment is lower-cased and a null becomes an empty string; text, font and color
            // are stored as given.
            this.textAlign = align != null ? align.ToLower() : "";
            this.verticalTextAlign = vertical != null ? vertical.ToLower() : "";
            this.isVisible = isVisible;
        }

        /// <summary>
        /// Encodes the bitmap as PNG, decodes those bytes into a new Image and saves that Image in
        /// its RawFormat, which for PNG input is PNG again; the Base64 of those bytes becomes
        /// base64.
        /// </summary>
        public void UpdateBase64(Bitmap img)
        {
            Image jpg = null;
            using (MemoryStream ms = new MemoryStream())
            {
                // The decoded image reads from its own copy of the bytes, which stays open while
                // GDI+ saves it again; keep this step order if the code is reworked.
                img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                jpg = Image.FromStream(new MemoryStream(ms.ToArray()));
            }
            if (jpg != null)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    jpg.Save(ms, jpg.RawFormat);
                    byte[] jpegBytes = ms.ToArray();
                    this.base64 = Convert.ToBase64String(jpegBytes);
                }
            }
        }

        /// <summary>
        /// Takes already encoded text, or a marker such as "mousearea", unchanged.
        /// </summary>
        public void UpdateBase64(string img)
        {
            this.base64 = img;
        }

        public string Rotation
        {
            get
            {
                // Gives six fixed decimals with a dot on any locale: 12.5 becomes "12.500000".
                return this.rotation.ToString("F6", CultureInfo.InvariantCulture);
            }
        }

        public string textBold
        {
            get
            {
                if (!this.isBold)
                {
                    return "";
                }
                else
                {
                    return "bold";
                }
            }
        }

        public string textItalic
        {
            get
            {
                if (!this.isItalic)
                {
                    return "";
                }
                else
                {
                    return "italic";
                }
            }
        }

        public string visible
        {
            get
            {
                if (!this.isVisible)
                {
                    return "0";
                }
                else
                {
                    return "1";
                }
            }
        }

        public string gaugeviz
        {
            get
            {
                if (!this.gaugeInVisible)
                {
                    return "1";
                }
                else
                {
                    return "0";
                }
            }
        }

        /// <summary>
        /// Builds JSON by hand with every value quoted as a string; gaugeText, textFont, textColor
        /// and redirect are escaped as JavaScript string content.
        /// </summary>
        public string GetJSON()
        {
            string r = "{\n";
            // Indexes get a letter prefix, so gaugeIdx 3 and imgIdx 7 are written as "g3" and
            // "i7".
            r += "\"gaugeIdx\": \"g" + this.gaugeIdx.ToString() + "\",";
            r += "\"gauW\": \"" + this.gauW.ToString() + "\",";
            r += "\"gauH\": \"" + this.gauH.ToString() + "\",";
            r += "\"imgIdx\": \"i" + this.imgIdx.ToString() + "\",";

            // The image data itself is left out; only the "mousearea" and "input" markers are
            // sent, with a space before them inside the value.
            if (this.base64.StartsWith("mousearea") || this.base64.StartsWith("input"))
            {
                r += "\"base64\": \" " + this.base64 + "\",";
            }

            // Hashes the ASCII bytes of base64 and Base64-encodes the 16-byte digest, so the JSON
            // carries a short value that changes when the image text changes; an empty base64
            // still yields a hash.
            byte[] calcHash = this.md5.ComputeHash(Encoding.ASCII.GetBytes(this.base64)); 
            r += "\"imd5\": \"" + Convert.ToBase64String(calcHash) + "\",";

            r += "\"posX\": \"" + this.posX.ToString() + "\",";
            r += "\"posY\": \"" + this.posY.ToString() + "\",";
            r += "\"sizeX\": \"" + this.sizeX.ToString() + "\",";
            r += "\"sizeY\": \"" + this.sizeY.ToString() + "\",";
            r += "\"rotation\": \"" + this.Rotation + "\",";
            r += "\"rotX\": \"" + this.rotX.ToString() + "\",";
            r += "\"rotY\": \"" + this.rotY.ToString() + "\",";
            r += "\"maskPosX\": \"" + this.maskPosX.ToString() + "\",";
            r += "\"maskPosY\": \"" + this.maskPosY.ToString() + "\",";
            r += "\"maskSizeX\": \"" + this.maskSizeX.ToString() + "\",";
            r += "\"maskSizeY\": \"" + this.maskSizeY.ToString() + "\",";
            r += "\"gaugeText\": \"" + HttpUtility.JavaScriptStringEncode(this.gaugeText) + "\",";
            r += "\"textFont\": \"" + HttpUtility.JavaScriptStringEncode(this.textFont) + "\",";
            r += "\"textColor\": \"" + HttpUtility.JavaScriptStringEncode(this.textColor) + "\",";
            r += "\"textSize\": \"" + this.textSize.ToString() + "\",";
            r += "\"textBold\": \"" + this.textBold + "\",";
            r += "\"textItalic\": \"" + this.textItalic + "\",";
            r += "\"textAlign\": \"" + this.textAlign + "\",";
            r += "\"verticalTextAlign\": \"" + this.verticalTextAlign + "\",";
            r += "\"visible\": \"" + this.visible + "\",";
            r += "\"redirect\": \"" + HttpUtility.JavaScriptStringEncode(this.redirect) + "\",";
            r += "\"gaugeviz\": \"" + this.gaugeviz + "\"";
            r += "}";
            return r;
        }

        /// <summary>
        /// Each item has one MD5 instance, reused on every GetJSON call.
        /// </summary>
        public MD5 md5 = System.Security.Cryptography.MD5.Create();
    }

    public class WebMouseEvent
    {
        /// <summary>
        /// Click events set button but leave delta at 0.
        /// </summary>
        public WebMouseEvent(int gaugeId, 
                             int posX,
                             int posY,
                             MOUSE_BUTTON button)
        {
            this.gaugeId = gaugeId;
            this.posX = posX;
            this.posY = posY;
            this.button = button;
            this.type = MOUSE_EVT_TYPE.CLICK;
        }

        /// <summary>
        /// The release argument is not read; choosing this overload is what makes the type RELEASE.
        /// </summary>
        public WebMouseEvent(int gaugeId,
                             int posX,
                             int posY,
                             MOUSE_BUTTON button,
                             bool release)
        {
            this.gaugeId = gaugeId;
            this.posX = posX;
            this.posY = posY;
            this.button = button;
            this.type = MOUSE_EVT_TYPE.RELEASE;
        }

        /// <summary>
        /// Wheel events carry delta and leave button at its default value.
        /// </summary>
        public WebMouseEvent(int gaugeId,
                             int posX,
                             int posY,
                             int delta)
        {
            this.gaugeId = gaugeId;
            this.posX = posX;
            this.posY = posY;
            this.delta = delta;
            this.type = MOUSE_EVT_TYPE.WHEEL;
        }

        public int gaugeId;
        public int posX;
        public int posY;
        public int delta;
        public MOUSE_EVT_TYPE type;
        public MOUSE_BUTTON button;
    }

    public class WebImageItem
    {
        /// <summary>
        /// Only IMAGE with a non-null bitmap, MOUSEAREA and INPUT create wui; an IMAGE type with a
        /// null bitmap, or any other type, leaves both wui and base64 null.
        /// </summary>
        public WebImageItem(int gaugeIdx,
                            int imgIdx,
                            Bitmap img,
                            DesktopFipDef def,
                            string fipname,
                            WebImageItemType type)
        {
            this.gaugeIdx = gaugeIdx;
            this.imgIdx = imgIdx;

            this.gauX = Convert.ToInt32(def.xPos);
            this.gauY = Convert.ToInt32(def.yPos);
            this.gauW = Convert.ToInt32(def.xSize);
            this.gauH = Convert.ToInt32(def.ySize);
            this.fileName = def.gaugeName;
            this.fipName = fipname;

            // Runs the same PNG round trip as WebUpdateItem.UpdateBase64, but stores the Base64 on
            // this item rather than on wui.
            if (type == WebImageItemType.IMAGE && img != null)
            {                
                Image jpg = null;
                using (MemoryStream ms = new MemoryStream())
                {
                    img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    jpg = Image.FromStream(new MemoryStream(ms.ToArray()));
                }
                if (jpg != null)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        jpg.Save(ms, jpg.RawFormat);
                        byte[] jpegBytes = ms.ToArray();
                        this.base64 = Convert.ToBase64String(jpegBytes);
                    }
                }
                this.wui = new WebUpdateItem(gaugeIdx, imgIdx);
            }
            else if (type == WebImageItemType.MOUSEAREA)
            {
                // The marker kinds copy the gauge rectangle into wui so its JSON carries gauW and
                // gauH; the IMAGE branch leaves those at zero.
                this.base64 = "mousearea";
                this.wui = new WebUpdateItem(gaugeIdx, imgIdx);
                this.wui.gauX = this.gauX;
                this.wui.gauY = this.gauY;
                this.wui.gauW = this.gauW;
                this.wui.gauH = this.gauH;
            }
            else if (type == WebImageItemType.INPUT)
            {
                this.base64 = "input";
                this.wui = new WebUpdateItem(gaugeIdx, imgIdx);
                this.wui.gauX = this.gauX;
                this.wui.gauY = this.gauY;
                this.wui.gauW = this.gauW;
                this.wui.gauH = this.gauH;
            }
        }

        /// <summary>
        /// Takes b64 as given and always creates wui, without copying the gauge rectangle into it.
        /// </summary>
        public WebImageItem(int gaugeIdx,
                            int imgIdx,
                            string b64,
                            DesktopFipDef def,
                            string fipname)
        {
            this.gaugeIdx = gaugeIdx;
            this.imgIdx = imgIdx;

            this.gauX = Convert.ToInt32(def.xPos);
            this.gauY = Convert.ToInt32(def.yPos);
            this.gauW = Convert.ToInt32(def.xSize);
            this.gauH = Convert.ToInt32(def.ySize);
            this.fileName = def.gaugeName;
            this.fipName = fipname;

            this.base64 = b64;
            this.wui = new WebUpdateItem(gaugeIdx, imgIdx);
        }

        public int gaugeIdx;
        public int imgIdx;
        public string base64;

        public WebUpdateItem wui;
        public int gauX;
        public int gauY;
        public int gauW;
        public int gauH;
        public string fileName;
        public string fipName;
        /// <summary>
        /// No constructor sets this, so it stays false until assigned from outside.
        /// </summary>
        public bool isIframe = false;
    }

    public class WebResponseItem
    {
        public WebResponseItem(int index,
                               string response)
        {
            this.index = index;
            // A null response is stored as an empty string.
            this.response = response != null ? response : "";
        }

        public int index;
        public string response;
    }

    public class SimFacilitiesList
    {
        public void CleanList(Dictionary<string, SimFacility> dict)
        {
            // Keys are copied to a list first, so entries can be removed inside the loop without
            // changing the collection being enumerated.
            foreach(string key in dict.Keys.ToList())
            {
                if (dict[key].Expired)
                    dict.Remove(key);
            }
        }

        /// <summary>
        /// Does the same cleanup for aircraft, based on SimAircraft's Expired.
        /// </summary>
        public void CleanList(Dictionary<string, SimAircraft> dict)
        {
            foreach (string key in dict.Keys.ToList())
            {
                if (dict[key].Expired)
                    dict.Remove(key);
            }
        }

        public Dictionary<string, SimFacility> apts = new Dictionary<string, SimFacility>();
        public Dictionary<string, SimFacility> vors = new Dictionary<string, SimFacility>();
        public Dictionary<string, SimFacility> ndbs = new Dictionary<string, SimFacility>();
        public Dictionary<string, SimFacility> wpts = new Dictionary<string, SimFacility>();
        public Dictionary<string, SimAircraft> acft = new Dictionary<string, SimAircraft>();
    }

    public class SimFacility
    {
        public string icao { get; set; }
        public GeoLocation loc { get; set; }
        /// <summary>
        /// Starts at 0, so a facility reads as expired until Update has been called once.
        /// </summary>
        protected long lastUpdatedTicks;
        
        public void Update()
        {
            this.lastUpdatedTicks = DateTime.Now.Ticks;
        }

        public bool Expired
        {
            get
            {
                // A tick is 100 ns, so 2 * 10,000,000 ticks is two seconds of local clock time: a
                // facility updated at time t stays current until t + 2 s and is expired after
                // that.
                if (DateTime.Now.Ticks - this.lastUpdatedTicks > 2 * 10000000L)
                    return true;
                else
                    return false;
            }
        }

        
    }
}

using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Linq;

namespace Syncfusion.XForms.RichTextEditor 
{

    /// <summary>
    /// Toolbar status of RichRextEditor 
    /// </summary>
    [DataContract ]
    public class SfToolbarStatus
    {
        /// <summary>
        /// Gets or sets the subscript
        /// </summary>
        [DataMember]
        public bool subscript { get; set; }

        /// <summary>
        /// Gets or sets the superscript
        /// </summary>
        [DataMember]
        public bool superscript { get; set; }

        /// <summary>
        /// Gets or sets the bold
        /// </summary>
        [DataMember]
        public bool bold { get; set; }

        /// <summary>
        /// Gets or sets the italic
        /// </summary>
        [DataMember]
        public bool italic { get; set; }

        /// <summary>
        /// Gets or sets the underline
        /// </summary>
        [DataMember]
        public bool underline { get; set; }
        private string backColor = string.Empty;
        /// <summary>
        /// Gets or sets the font color
        /// </summary>
        /// 
        [DataMember]
        public string fontcolor 
        {
            get
            {
                return fontColor;
            }
            set
            {
                fontColor = ConvertRgbToHexString(value);
            }
        }

                /// <summary>
        /// Gets or sets the background color
        /// </summary>

        [DataMember]
        public string backgroundcolor 
        {
            get
            {
                return backColor;
            }
            set
            {
                backColor = ConvertRgbToHexString(value);
            }
        }

        private string fontColor = string.Empty;
        private string fontName = string.Empty;
        /// <summary>
        /// Gets or sets the font size
        /// </summary>
        [DataMember]
        public string fontsize { get; set; }

        /// <summary>
        /// Gets or sets the text alignment
        /// </summary>
        [DataMember]
        public string alignments { get; set; }

        /// <summary>
        /// When true, to enable list 
        /// </summary>
        [DataMember]
        public bool orderedlist { get; set; }

        /// <summary>
        /// When true, to enable list 
        /// </summary>
        [DataMember]
        public bool unorderedlist { get; set; }

        /// <summary>
        /// Gets or sets the formats
        /// </summary>
        [DataMember]
        public string formats { get; set; }

        /// <summary>
        /// When true enables the create link.
        /// </summary>
        [DataMember]
        public bool createlink { get; set; }

        /// <summary>
        /// Gets or sets the font name
        /// </summary>
        [DataMember]
        public string fontname 
        {
            get
            {
                return fontName;
            }
            set
            {
                if (value != null)
                {
                    // Drops every character other than letters, digits, colon and comma, so
                    // "\"Times New Roman\", serif" becomes "TimesNewRoman,serif".
                    fontName = Regex.Replace(value, "[^0-9a-zA-Z:,]+", string.Empty);
                }
            }
        }

        /// <summary>
        /// Converts a CSS-style rgb or rgba string to hex: rgb gives RRGGBB and rgba gives
        /// RRGGBBAA. Null or any other format gives an empty string.
        /// </summary>
        private string ConvertRgbToHexString(string color)
        {
            // The rgba test must come first, because "rgba" also contains "rgb".
            if (color != null && color.Contains("rgba"))
            {
                color = color.Replace(" ", string.Empty);
                color = color.Replace ("rgba", string.Empty);
                color = color.Replace("(", string.Empty);
                color = color.Replace(")", string.Empty);
                string[] rgbaParts = color.Split(new char[] { ',' });
                // The first three channels are whole numbers. A component that is not a plain
                // integer throws FormatException.
                int[] rgbaValues = rgbaParts.Take(3).Select(item => int.Parse(item)).ToArray();
                // Alpha is a 0–1 fraction scaled to 0–255 with invariant-culture parsing, so
                // "rgba(255, 0, 0, 0.5)" gives round(127.5) = 128 and the result "FF000080".
                int alpha = (int)Math.Round(double.Parse(rgbaParts[3], CultureInfo.InvariantCulture) * 255);
                System.Drawing.Color parsedColor = System.Drawing.Color.FromArgb(alpha, rgbaValues[0], rgbaValues[1], rgbaValues[2]);
                // Alpha is appended after the color channels, not put in front.
                return parsedColor.R.ToString("X2") + parsedColor.G.ToString("X2") + parsedColor.B.ToString("X2")+ parsedColor.A.ToString("X2");

            }
            else if (color != null && color.Contains("rgb"))
            {
                color = color.Replace(" ", string.Empty);
                color = color.Replace("rgb", string.Empty);
                color = color.Replace("(", string.Empty);
                color = color.Replace(")", string.Empty);
                int[] rgbaValues = color.Split(new char[] { ',' }).Select(item => int.Parse(item)).ToArray();
                System.Drawing.Color parsedColor = System.Drawing.Color.FromArgb(rgbaValues[0], rgbaValues[1], rgbaValues[2]);
                
                string hexString = parsedColor.R.ToString("X2") + parsedColor.G.ToString("X2") + parsedColor.B.ToString("X2");
                // rgb(51,51,51) maps to an empty string, the same as having no color set.
                return hexString == "333333" ? string.Empty : hexString;
            }
            return string.Empty;
        }
    }


    /// <summary>
    /// RichTextEditor image source
    /// </summary>
    public class ImageSource
    {
        /// <summary>
        /// Gets or sets save path.
        /// </summary>
        public ImageSaveOption SaveOption { get; set; }

        /// <summary>
        /// Gets or sets stream to process the image source for editing.
        /// </summary>
        public System.IO.Stream ImageStream { get; set; }
        /// <summary>
        /// Gets or sets width of the image.
        /// </summary>
        private int width = -1;
        /// <summary>
        /// Stays -1 unless set.
        /// </summary>
        public int Width
        {
            get { return width; }
            set { width = value; }
        }

        /// <summary>
        /// Gets or sets Height of the image.
        /// </summary>
        private int height = -1;
        /// <summary>
        /// Stays -1 unless set.
        /// </summary>
        public int Height
        {
            get { return height; }
            set { height = value; }
        }
    }
}

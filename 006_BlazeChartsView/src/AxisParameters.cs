/*
 * Holds parallel string arrays for one chart axis. Option holds the labels shown to the user,
 * while Value and AltValue hold strings looked up by the same index. Each getter falls back to
 * element 0 when the index is out of range, so a combo box's SelectedIndex, even -1, can be passed
 * directly.
 */
using System;
using System.Linq;

namespace Blaze.Charts.View
{
    public class AxisParameters
    {
        public AxisParameters()
        {

        }

        public string[] Option { get; set; } //x-axis option
        public string[] Value { get; set; } //y-axis option
        public string[] AltValue { get; set; } //alternative Enum

        public void initOption(string[] value)
        {
            Option = value; 
        }

        /// <summary>
        /// An empty array makes the fallback element 0 throw IndexOutOfRangeException, and a null
        /// array makes Count throw ArgumentNullException.
        /// </summary>
        public string GetValue(int index)
        {
            if (0 <= index && index < Value.Count<string>())
            {
                return Value[index];
            }
            return Value[0];
        }

        public string GetAltValue(int index)
        {
            if (0 <= index && index < AltValue.Count<string>())
            {
                return AltValue[index];
            }
            return AltValue[0];
        }

        public int GetSize()
        {
            return Value.Count<string>();
        }

        public string GetOption(int index)
        {
            if (0 <= index && index < Option.Count<string>())
            {
                return Option[index];
            }
            return Option[0];
        }

        public string[] GetOptions()
        {
            return Option;
        }
        
    }
}

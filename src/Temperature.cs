/*
 * Maps a temperature reading to a hex color string using a static table of eleven bands that the
 * static constructor builds once. Each Temperature takes the color of the first band that holds
 * its value, with the lower bound exclusive and the upper inclusive. Values outside -20 to 40 fall
 * back to the color of the end band nearest them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tiger.Common
{
    [Serializable]
    public class Temperature
    {
        private static List<TemperatureScale> _tempScales;
        private float _temperatureValue; 
        private string _temperatureColor;

        /// <summary>
        /// Keep the bands ascending and contiguous, because the constructor treats index 0 as the
        /// lowest band and the last index as the highest.
        /// </summary>
        static Temperature()
        {
            _tempScales = new List<TemperatureScale>();
            _tempScales.Add(new TemperatureScale(-20f, -10f, "#ffffff"));
            _tempScales.Add(new TemperatureScale(-10f, -5f, "#ccffff"));
            _tempScales.Add(new TemperatureScale(-5f, 0f, "#99ffff"));
            _tempScales.Add(new TemperatureScale(0f, 5f, "#66ccff"));
            _tempScales.Add(new TemperatureScale(5f, 10f, "#54a9ff"));
            _tempScales.Add(new TemperatureScale(10f, 15f, "#ccff99"));
            _tempScales.Add(new TemperatureScale(15f, 20f, "#ffff99"));
            _tempScales.Add(new TemperatureScale(20f, 25f, "#ffcc66"));
            _tempScales.Add(new TemperatureScale(25f, 30f, "#ff9966"));
            _tempScales.Add(new TemperatureScale(30f, 35f, "#cc6666"));
            _tempScales.Add(new TemperatureScale(35f, 40f, "#666666"));
        }

        public Temperature(float temperature)
        {
            _temperatureValue = temperature;
            // The scan stops at the first match; for example, 12.5 fails until 10 < 12.5 <= 15 and
            // then takes the sixth band's color.
            for (int i = 0; i < _tempScales.Count; i++)
            {
                if (_temperatureValue > _tempScales[i].FromTemp && _temperatureValue <= _tempScales[i].ToTemp)
                {
                    _temperatureColor = _tempScales[i].TempColor;
                    break;
                }
            }
            // No band matches only outside (-20, 40]: both -25 and exactly -20 take the first
            // color, and 41 takes the last. NaN fails every comparison and also takes the last.
            if (string.IsNullOrEmpty(_temperatureColor))
            {
                if (_temperatureValue <= _tempScales[0].FromTemp)
                {
                    _temperatureColor = _tempScales[0].TempColor;
                }
                else
                {
                     _temperatureColor = _tempScales[_tempScales.Count - 1].TempColor;                    
                }                
            }
        }

        public float TemperatureValue
        {
            get { return _temperatureValue; }
        }

        public string TemperatureColor
        {
            get { return _temperatureColor; }
        }

    }
    /// <summary>
    /// An immutable band with its color; Temperature reads FromTemp as an exclusive lower bound.
    /// </summary>
    public class TemperatureScale
    {
        private float _fromTemp;
        private float _toTemp;
        private string _tempColor;

        public TemperatureScale(float from, float to, string tempColor)
        {
            _fromTemp = from;
            _toTemp= to;
            _tempColor = tempColor;
        }

        public float FromTemp
        {
            get { return _fromTemp; }
        }

        public float ToTemp
        {
            get { return _toTemp; }
        }

        public string TempColor
        {
            get { return _tempColor; }
        }
    
    }
}

/*
 * Holds current and daily weather as raw JSON objects, plus a typed class for one day's values.
 */
using Newtonsoft.Json.Linq;

namespace PelviRio.JSON
{
    class Weather
    {
        public JObject currently { get; set; }
        public JObject daily { get; set; }
    }

    class WeatherDailyData
    { 
        /// <summary>
        /// Time fields here are plain doubles; no date conversion happens in this class.
        /// </summary>
        public double time { get; set; }
        public string summary { get; set; }
        public string icon { get; set; }
        public double sunriseTime { get; set; }
        public double sunsetTime { get; set; }
        public float temperatureMin { get; set; }
        public float temperatureMax { get; set; }
        public float precipProbability { get; set; }
        public string precipType { get; set; }
    }
}

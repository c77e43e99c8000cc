/*
 * Stores a saved location together with its last fetched weather and persists it through
 * IBinarySerializable. Write emits Version first and then every field in a fixed order, and Read
 * consumes them in exactly that order. Adding or reordering a field therefore means changing both
 * methods together. The constructor sets every string to empty because BinaryWriter.Write(string)
 * throws on null.
 */
using System;
using System.Windows;
using System.IO;
using Microsoft.Xna.Framework.Media;
using System.Windows.Resources;

namespace PhotoWeather.Classes
{
    public class MyLocationItem : IBinarySerializable
    {
        public string LocationName { get; set; }
        public string LocationCountry { get; set; }
        public string LocationAdmin1 { get; set; }
        public string LocationID { get; set; }
        public int UnitType { get; set; }
        /// <summary>
        /// Version is written first in each record. Read loads it but never branches on it, so all
        /// stored records must share the current field layout.
        /// </summary>
        public int Version { get; set; }
        public MyLocationItem()
        {
            LocationName = "";
            LocationCountry = "";
            LocationAdmin1 = "";
            LocationID = "";
            Condition = "";
            Temperature = 0;
            TakenAt = DateTime.MinValue;
            WeatherDate = DateTime.MinValue;
            WeatherCode = "";
            ImageUrl = "";
            UnitType = 0;
            Version = 0;

        }

        public string Condition { get; set; }
        public int Temperature { get; set; }
        public DateTime TakenAt { get; set; }
        public DateTime WeatherDate { get; set; }
        public string WeatherCode { get; set; }
        public string ImageUrl { get; set; }

        public void Write(System.IO.BinaryWriter writer)
        {
            writer.Write(Version);
            writer.Write(LocationName);
            writer.Write(LocationCountry);
            writer.Write(LocationAdmin1);
            writer.Write(LocationID);
            writer.Write(UnitType);
            writer.Write(Condition);
            writer.Write(Temperature);
            // Dates are stored as strings from DateTime.ToString() and parsed back with
            // DateTime.Parse in Read.
            writer.Write(TakenAt.ToString());
            writer.Write(WeatherDate.ToString());
            writer.Write(ImageUrl);
            writer.Write(WeatherCode);
        }

        public void Read(System.IO.BinaryReader reader)
        {   

            Version = reader.ReadInt32();
            LocationName = reader.ReadString();
            LocationCountry = reader.ReadString();
            LocationAdmin1 = reader.ReadString();
            LocationID = reader.ReadString();
            UnitType = reader.ReadInt32();
            Condition = reader.ReadString();
            Temperature = reader.ReadInt32();
            // If a date does not parse, it falls back to DateTime.MinValue. ReadString has already
            // consumed the string by then, so ImageUrl and WeatherCode still read from the right
            // position.
            try
            {
                TakenAt = DateTime.Parse(reader.ReadString());
            }
            catch
            {
                TakenAt = DateTime.MinValue;
            }
            try
            {
                WeatherDate = DateTime.Parse(reader.ReadString());
            }
            catch
            {
                WeatherDate = DateTime.MinValue;
            }
            ImageUrl = reader.ReadString();
            WeatherCode = reader.ReadString();
        }
    }

}

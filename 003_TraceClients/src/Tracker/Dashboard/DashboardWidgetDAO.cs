/*
 * Plain data classes for dashboard charts, widget definitions and per-user widget settings,
 * holding only public get/set properties with no logic. Chart series pair a string key with a list
 * of points, and several point properties are typed object, so any value can be stored in them.
 */
using System;
using System.Collections.Generic;
using Dapper;

namespace Trace.Clients.Tracker.Dashboard
{
    public class AvgMinMaxChartModel
    {
        /// <summary>
        /// The lower-case names key and values are the property names as written, so any name-based
        /// mapping or serialization sees them in that form.
        /// </summary>
        public string key { get; set; }
        public List<AvgMinMaxDataPoint> values { get; set; }
    }

    public class AvgMinMaxDataPoint
    {
        /// <summary>
        /// Typed object so each value can be a number, a date or null, and it is boxed when it is a
        /// value type.
        /// </summary>
        public object Average { get; set; }
        public object Minimum { get; set; }
        public object Maximum { get; set; }
        public object Month { get; set; }
        public object Year { get; set; }
    }

    public class ChartDataPoint
    {
        /// <summary>
        /// Like the properties above, x and y accept any value, so callers must cast them back when
        /// they read them.
        /// </summary>
        public object x { get; set; }
        public object y { get; set; }
    }

    public class ConfigurationRequest
    {
        public string ClientConfiguration { get; set; }
    }

    public class DashboardConfiguration
    {
        public int DashboardConfigId { get; set; }
        public string WidgetId { get; set; }
        public string UserId { get; set; }
        public string ConfigurationData { get; set; }
    }

    public class FaxInOutDataPoint
    {
        public int FaxIn { get; set; }
        public int FaxOut { get; set; }
        /// <summary>
        /// FaxTotal is stored on its own; nothing here computes it from FaxIn and FaxOut or keeps
        /// it equal to their sum.
        /// </summary>
        public int FaxTotal { get; set; }
        public DateTime Date { get; set; }
    }

    public class LineChartModel
    {
        public string key { get; set; }
        public List<ChartDataPoint> values { get; set; }
    }

    public class Scorecard
    {
        public string Name { get; set; }
        public int Id { get; set; }
    }

    public class Team
    {
        public int TeamID { get; set; }
        public string HospitalCode { get; set; }
        public string TeamCode { get; set; }
        public string TeamDescription { get; set; }
    }

    public class VoiceDataPoint
    {
        public int TrackingNumberCount { get; set; }
        public DateTime Date { get; set; }
        public string UserName { get; set; }
    }

    public class Widget
    {
        public string Identifier { get; set; }
        public string DisplayName { get; set; }
        public string Type { get; set; }
        public string ExtraData { get; set; }
        public string GridFilter { get; set; }
        public string ClientConfiguration { get; set; }
        /// <summary>
        /// Defaults to false, so a widget built without setting this property is not shown in the
        /// list.
        /// </summary>
        public bool ShowInList { get; set; }
    }
}

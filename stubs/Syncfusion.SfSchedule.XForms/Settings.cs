// Stand-in for the settings, mapping and event-argument types of Syncfusion.SfSchedule.XForms that the
// app's code and XAML use: plain holders of the values set.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Syncfusion.SfSchedule.XForms
{
    public enum ScheduleView { DayView, WeekView, WorkWeekView, MonthView, TimelineView }

    public enum MonthNavigationDirections { Vertical, Horizontal }

    public class HeaderStyle
    {
        public Color TextColor { get; set; }
    }

    /// <summary>
    /// Empty here; the real style carries colours and fonts for month cells.
    /// </summary>
    public class MonthViewCellStyle { }

    public class ScheduleAppointmentMapping
    {
        public string SubjectMapping { get; set; }
        public string StartTimeMapping { get; set; }
        public string EndTimeMapping { get; set; }
        public string ColorMapping { get; set; }
        public string IsAllDayMapping { get; set; }
        public string RecurrenceRuleMapping { get; set; }
    }

    public class DayLabelSettings
    {
        public double TimeLabelSize { get; set; }
        public string TimeFormat { get; set; }
    }

    public class DayViewSettings
    {
        public DayLabelSettings DayLabelSettings { get; set; } = new DayLabelSettings();
        public double StartHour { get; set; }
        public double EndHour { get; set; } = 24;
    }

    public class MonthViewSettings
    {
        public bool ShowAgendaView { get; set; }
        public double AgendaViewHeight { get; set; }
        public MonthNavigationDirections MonthNavigationDirection { get; set; }
    }

    public class SelectionStyle
    {
        public Color BackgroundColor { get; set; }
        public Color BorderColor { get; set; }
        public double BorderThickness { get; set; }
        public double BorderCornerRadius { get; set; }
    }

    public class CellTappedEventArgs : EventArgs
    {
        public DateTime Datetime { get; internal set; }
        public object Appointment { get; internal set; }
    }

    public class MonthInlineAppointmentTappedEventArgs : EventArgs
    {
        public DateTime selectedDate { get; internal set; }
        public object Appointment { get; internal set; }
    }

    public class VisibleDatesChangedEventArgs : EventArgs
    {
        public List<DateTime> visibleDates { get; internal set; }
    }
}

// Stand-in for Syncfusion.SfSchedule.XForms.SfSchedule: a ContentView listing the visible dates (a
// 6-week month grid, a week or a day around SelectedDate, today by default), each with the
// appointments of DataSource that start on it (read through AppointmentMapping). It announces the
// visible dates (VisibleDatesChangedEvent) when its page appears and whenever SelectedDate moves them;
// a tap on a date raises CellTapped (and shows SelectionView there), a double tap CellDoubleTapped, a
// tap on an appointment CellTapped with it (in month view MonthInlineAppointmentTapped).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfSchedule.XForms
{
    public class SfSchedule : ContentView
    {
        public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SfSchedule), null,
            propertyChanged: (b, o, n) => ((SfSchedule)b).DataSourceChanged(o, n));
        public static readonly BindableProperty ScheduleViewProperty = BindableProperty.Create(nameof(ScheduleView), typeof(ScheduleView), typeof(SfSchedule), ScheduleView.WeekView,
            propertyChanged: (b, o, n) => ((SfSchedule)b).DatesMoved());
        public static readonly BindableProperty SelectedDateProperty = BindableProperty.Create(nameof(SelectedDate), typeof(DateTime?), typeof(SfSchedule), null,
            BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfSchedule)b).DatesMoved());

        public event EventHandler<CellTappedEventArgs> CellTapped;
        public event EventHandler<CellTappedEventArgs> CellDoubleTapped;
        public event EventHandler<MonthInlineAppointmentTappedEventArgs> MonthInlineAppointmentTapped;
        public event EventHandler<VisibleDatesChangedEventArgs> VisibleDatesChangedEvent;

        readonly StackLayout days = new StackLayout();
        List<DateTime> announced;
        DateTime? tappedDate;
        Page page;
        Element watched;
        bool shown;

        public SfSchedule()
        {
            Content = new ScrollView { Content = days };
        }

        public IEnumerable DataSource { get => (IEnumerable)GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }
        public ScheduleView ScheduleView { get => (ScheduleView)GetValue(ScheduleViewProperty); set => SetValue(ScheduleViewProperty, value); }
        public DateTime? SelectedDate { get => (DateTime?)GetValue(SelectedDateProperty); set => SetValue(SelectedDateProperty, value); }
        /// <summary>
        /// Locale, TimeIntervalHeight, HeaderStyle, MonthCellStyle, DayViewSettings,
        /// MonthViewSettings and SelectionStyle are stored but never read. Unlike in Syncfusion's
        /// schedule, they change no formatting, layout or colour. Dates are shown in the current
        /// culture's short date format.
        /// </summary>
        public string Locale { get; set; }
        public double TimeIntervalHeight { get; set; }
        public HeaderStyle HeaderStyle { get; set; }
        public MonthViewCellStyle MonthCellStyle { get; set; }
        public ScheduleAppointmentMapping AppointmentMapping { get; set; }
        public DayViewSettings DayViewSettings { get; set; }
        public MonthViewSettings MonthViewSettings { get; set; }
        public SelectionStyle SelectionStyle { get; set; }
        public View SelectionView { get; set; }

        List<DateTime> VisibleDates()
        {
            var anchor = (SelectedDate ?? DateTime.Today).Date;
            // Weeks always start on Sunday, because this stub has no FirstDayOfWeek setting like
            // Syncfusion's schedule. TimelineView takes the default branch and lists the same
            // seven days as WeekView, where Syncfusion draws a horizontal timeline.
            var weekStart = anchor.AddDays(-(int)anchor.DayOfWeek);
            switch (ScheduleView)
            {
                case ScheduleView.DayView:
                    return new List<DateTime> { anchor };
                case ScheduleView.MonthView:
                    var first = new DateTime(anchor.Year, anchor.Month, 1);
                    return Enumerable.Range(0, 42).Select(i => first.AddDays(i - (int)first.DayOfWeek)).ToList();
                case ScheduleView.WorkWeekView:
                    return Enumerable.Range(1, 5).Select(i => weekStart.AddDays(i)).ToList();
                default:
                    return Enumerable.Range(0, 7).Select(i => weekStart.AddDays(i)).ToList();
            }
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            FindPage();
        }

        void FindPage()
        {
            if (watched != null)
                watched.PropertyChanged -= AncestorChanged;
            watched = null;
            Element e = this;
            while (e.Parent != null && !(e is Page))
                e = e.Parent;
            if (e is Page p)
            {
                if (page != null)
                    page.Appearing -= PageAppearing;
                page = p;
                page.Appearing += PageAppearing;
            }
            else
            {
                watched = e;
                watched.PropertyChanged += AncestorChanged;
            }
        }

        void AncestorChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Parent))
                FindPage();
        }

        void PageAppearing(object sender, EventArgs e)
        {
            announced = null;
            shown = true;
            DatesMoved();
        }

        void DatesMoved()
        {
            Redraw();
            if (!shown)
                return;
            var dates = VisibleDates();
            if (announced != null && announced.SequenceEqual(dates))
                return;
            announced = dates;
            VisibleDatesChangedEvent?.Invoke(this, new VisibleDatesChangedEventArgs { visibleDates = dates });
        }

        void DataSourceChanged(object oldValue, object newValue)
        {
            if (oldValue is INotifyCollectionChanged o)
                o.CollectionChanged -= ItemsChanged;
            if (newValue is INotifyCollectionChanged n)
                n.CollectionChanged += ItemsChanged;
            Redraw();
        }

        void ItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Redraw();

        object Read(object item, string path) =>
            string.IsNullOrEmpty(path) ? null : item?.GetType().GetProperty(path)?.GetValue(item);

        void Redraw()
        {
            days.Children.Clear();
            var items = DataSource?.Cast<object>().ToList() ?? new List<object>();
            foreach (var date in VisibleDates())
            {
                var row = new StackLayout();
                var label = new Label { Text = date.ToString("d") };
                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, e) => { tappedDate = date; Redraw(); CellTapped?.Invoke(this, new CellTappedEventArgs { Datetime = date }); };
                var doubleTap = new TapGestureRecognizer { NumberOfTapsRequired = 2 };
                doubleTap.Tapped += (s, e) => CellDoubleTapped?.Invoke(this, new CellTappedEventArgs { Datetime = date });
                label.GestureRecognizers.Add(tap);
                label.GestureRecognizers.Add(doubleTap);
                row.Children.Add(label);
                // An appointment is listed only under the date on which its start time falls, with
                // no end time, duration, recurrence or time slot. Syncfusion's schedule instead
                // spreads it over its time span and repeats it according to its recurrence rule.
                foreach (var item in items.Where(i => Read(i, AppointmentMapping?.StartTimeMapping) is DateTime start && start.Date == date))
                {
                    var appointment = new Label { Text = Read(item, AppointmentMapping?.SubjectMapping)?.ToString() };
                    var appointmentTap = new TapGestureRecognizer();
                    appointmentTap.Tapped += (s, e) =>
                    {
                        if (ScheduleView == ScheduleView.MonthView)
                            MonthInlineAppointmentTapped?.Invoke(this, new MonthInlineAppointmentTappedEventArgs { selectedDate = date, Appointment = item });
                        else
                            CellTapped?.Invoke(this, new CellTappedEventArgs { Datetime = date, Appointment = item });
                    };
                    appointment.GestureRecognizers.Add(appointmentTap);
                    row.Children.Add(appointment);
                }
                if (SelectionView != null && tappedDate == date)
                {
                    (SelectionView.Parent as Layout<View>)?.Children.Remove(SelectionView);
                    row.Children.Add(SelectionView);
                }
                days.Children.Add(row);
            }
        }
    }
}

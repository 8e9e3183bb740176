using System;
using System.Collections.ObjectModel;

namespace NetworkManager
{
    /// <summary>
    /// One check's response time in ms (null when the host did not answer) and when it was made.
    /// </summary>
    public class ResponseTimePoint
    {
        public ResponseTimePoint(int? responseTime, DateTime date)
        {
            ResponseTime = responseTime;
            Date = date;
        }

        public int? ResponseTime { get; private set; }
        public DateTime Date { get; private set; }
    }

    /// <summary>
    /// The newest response time points, at most size of them.
    /// </summary>
    public class ResponseTimePointCollection : ObservableCollection<ResponseTimePoint>
    {
        private readonly int _size;

        public ResponseTimePointCollection(int size)
        {
            _size = size;
        }

        protected override void InsertItem(int index, ResponseTimePoint item)
        {
            base.InsertItem(index, item);
            while (Count > _size)
                RemoveAt(0);
        }
    }
}

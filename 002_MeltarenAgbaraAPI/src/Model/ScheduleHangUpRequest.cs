/*
 * Holds a call UUID and the time at which to hang it up, both kept as strings.
 */
namespace Meltaren.Agbara.API.Model
{
    public class ScheduleHangUpRequest
    {
        private string time;
        public string Time
        {
            get { return time; }
            set { time = value; }
        }

        private string call_uuid;

        public string CallUUID
        {
            get { return call_uuid; }
            set { call_uuid = value;}
        }
    }
}

/*
 * Reply to a scheduled hangup: a message, the schedule's id, and a success flag exposed as Result
 * over the field named status.
 */
namespace Meltaren.Agbara.API.Model
{
    public class ScheduleHangUpResponse
    {
        private string message;

        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        private string schedule_id;

        public string ScheduleId
        {
            get { return schedule_id; }
            set { schedule_id = value; }
        }

        private bool status;

        public bool Result
        {
            get { return status; }
            set { status = value; }
        }
    }
}

/*
 * Outcome of a recording: file path, success flag and duration in milliseconds.
 * AnsweredEvent.Record sets -1 for an unknown duration, and on failure an empty path and 0.
 */
namespace Meltaren.Agbara.API.Model
{
    public class RecordResponse
    {
        private string recordfile;
        private bool result;
        private int recordDuration;
        public string RecordFile
        {
            get { return recordfile; }
            set { recordfile = value; }
        }

        public bool Result
        {
            get { return result; }
            set { result = value; }
        }

        public int RecordDuration
        {
            get { return recordDuration; }
            set { recordDuration = value; }
        }
    }
}

/*
 * Plain data holder for an action's id, date, start and end times, store name, calendar event id
 * and day count.
 */
namespace elraLor;

internal class ActionMDL
{
	public int ActionId { get; set; }
    public DateTime ActionDate { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public string StoreName { get; set; }
    public string CalendarEventId { get; set; }
    public int Days { get; set; }
}

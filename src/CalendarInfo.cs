/*
 * Data holder linking an action and an employee to a calendar event id and a phone model.
 */
namespace elraLor;

internal class CalendarInfo
{
    public int ActionId { get; set; }
    public string CalendarEventId { get; set; }
    public int EmployeeId { get; set; }
    public string PhoneModel { get; set; }
}

/*
 * Plain data holder that pairs a status string with a message string.
 */
namespace ValbeVio.JSON
{
    class Status
    {
        public string status { get; set; }
        public string message { get; set; }
    }
}

// Stand-in for the maker's MaliceLite library, which no registry serves: only what src/ uses.
namespace MaliceLite
{
    public class APIJson
    {
        public string SelectedDB { get; set; }
        public DateTime EndDate { get; set; }
        public bool IsDebug { get; set; }
    }
}

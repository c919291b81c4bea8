// Stand-in for the maker's AmiLite library, which no registry serves: only what src/ uses.
namespace AmiLite
{
    public class LoginJson
    {
    }

    public class ApiUser
    {
        public string Name { get; set; }
        public DateTime EndDate { get; set; }
    }
}

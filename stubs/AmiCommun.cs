// Stand-in for the maker's AmiCommun library, which no registry serves: only what src/ uses.
namespace AmiCommun
{
    public class ListParams
    {
        public ListParams(string text)
        {
        }
    }
}

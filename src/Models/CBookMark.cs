/*
 * Bookmark record holding a description and a position, serialized as XML.
 */
namespace WinPlayWPF.Models
{
    public class CBookMark
    {
        public string Description { set; get; }
        public double Position { set; get; }
    }
}

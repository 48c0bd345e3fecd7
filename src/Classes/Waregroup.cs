/*
 * Holds one ware group's ID, name and timestamps, set through the Set_ methods. articleCount works
 * out the group's size from Cache.Articles on each read.
 */
namespace GardaNia.Classes
{
    internal class Waregroup
    {
        private int id;
        private string name;
        private DateTime created;
        private DateTime changed;

        public string Name { get { return name; } }

        public int articleCount 
        { 
            // Counts every cached article whose group ID equals this group's ID, scanning the
            // whole list each time. A null Cache.Articles makes the foreach throw.
            get {
                int count = 0;
                foreach (Article article in Cache.Articles)
                {
                    if(article.Get_WaregroupID() == this.id)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        public void Set_ID(int id) { this.id = id; }
        public void Set_Name(string name) { this.name = name; }
        public void Set_Created(DateTime created) { this.created = created; }
        public void Set_Changed(DateTime changed) { this.changed = changed; }
        public int Get_ID() { return id; }
        public string GetName() { return name; }
        public DateTime GetCreated() { return created; }
        public DateTime GetChanged() { return changed; }
    }
}

/*
 * Holds one article's data in private fields, filled through the Set_ methods and read through
 * Get_ methods or read-only properties. The derived properties read the static Cache each time
 * they are called. The ware group name is looked up by ID in Cache.Waregroups. The image names
 * come from matching this article's ID against the names in Cache.ArticleImages, so those lists
 * must be filled before these properties are read.
 */
namespace GardaNia.Classes
{
    public class Article
    {
        private int id;
        private string name;
        private int WaregroupID;
        private double size;
        private double weight;
        private double price;
        private int stock;
        private DateTime created;
        private DateTime changed;

        public int ID { get { return id; } }
        public string Name { get { return name; } }
        public string WaregroupName
        {
            get
            {
                // Searches the list on every read and returns the name of the first group with a
                // matching ID. A null Cache.Waregroups makes the foreach throw.
                foreach (Waregroup waregroup in Cache.Waregroups) if (waregroup.Get_ID() == WaregroupID) return waregroup.GetName();
                return "not found";
            }
        }
        public double Size { get { return size; } }
        public double Weight { get { return weight; } }
        public double Price { get { return price; } }

        public string LocalImagePathFront
        {
            get 
            { 
                // Get_ID()+"_1" turns the int into text, so ID 12 matches the first entry starting
                // with "12_1", such as "12_1.jpg", and returns the base URL followed by that name.
                // If nothing matches, the result is an empty string.
                foreach (string URL in Cache.ArticleImages) if(URL.StartsWith(Get_ID()+"_1")) return Cache.ArticleImages_BaseURL + URL;
                return "";
            }
        }

        public string LocalImagePathBack
        {
            get
            {
                foreach (string URL in Cache.ArticleImages) if (URL.StartsWith(Get_ID() + "_2")) return Cache.ArticleImages_BaseURL + URL;
                return "";
            }
        }

        public string ImageNameFront
        {
            get
            {
                // Returns the bare name without the base URL. PDF_Generator uses it as the key
                // suffix and local file name, and checks it against the empty string.
                foreach (string URL in Cache.ArticleImages) if (URL.StartsWith(Get_ID() + "_1")) return URL;
                return "";
            }
        }

        public string ImageNameBack
        {
            get
            {
                foreach (string URL in Cache.ArticleImages) if (URL.StartsWith(Get_ID() + "_2")) return URL;
                return "";
            }
        }

        public void Set_ID(int id) { this.id = id; }
        public void Set_Name(string name) { this.name = name; }
        public void Set_WaregroupID(int id) { WaregroupID = id; }
        public void Set_Size(double size) { this.size = size; }
        public void Set_Weight(double weight) { this.weight = weight; }
        public void Set_Price(double price) { this.price = price; }
        public void Set_Stock(int stock) { this.stock = stock; }
        public void Set_Created(DateTime created) { this.created = created; }
        public void Set_Changed(DateTime changed) { this.changed = changed; }
        public int Get_ID() { return id; }
        public string Get_Name() { return name; }
        public int Get_WaregroupID() { return WaregroupID; }
        public double Get_Size() { return size; }
        public double Get_Weight() { return weight; }
        public int Get_Stock() { return stock; }
        public double Get_Price() { return price; }
        public DateTime Get_Created() { return created; }
        public DateTime Get_Changed() { return changed; }
    }
}

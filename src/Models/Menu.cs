using System.Collections.Generic;

namespace CalculadoraTallas.Models
{
    /// <summary>
    /// Menu entry built from the MENU permissions of the session.
    /// </summary>
    public class Menu
    {
        public int? ID { get; set; }
        public string ACTIVITY { get; set; }
        public string ITEM { get; set; }
        public string CONTROLLER { get; set; }
        public string VIEW { get; set; }
        public List<Menu> CHILDREN { get; set; }
    }
}

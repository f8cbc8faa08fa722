/*
 * Pairs a size label with its decimal share value.
 */
using System.Web;

namespace CalculadoraTallas.Models
{
    public class ShareSize
    {
        public decimal share { get; set; }
        public string size { get; set; }
    }
}

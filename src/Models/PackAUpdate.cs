/*
 * Pairs a record id with the new integer value for it.
 */
namespace CalculadoraTallas.Models
{
    public class PackAUpdate
    {
        public int id { get; set; }
        public int value { get; set; }
    }
}

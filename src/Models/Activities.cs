namespace CalculadoraTallas.Models
{
    /// <summary>
    /// Row of the activities grid: EXIST is "S" when the profile holds the activity, "N" otherwise.
    /// </summary>
    public class Activities
    {
        public int ID { get; set; }
        public string ACTIVITY { get; set; }
        public string EXIST { get; set; }
    }
}

namespace LanraBex.DataTest
{
    /// <summary>
    /// Rebel信息
    /// </summary>
    public class RebelInfo
    {
        /// <summary>
        /// id
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// DI
        /// </summary>
        public bool DI { get; set; }

        /// <summary>
        /// DO
        /// </summary>
        public bool DO { get; set; }
    }
}

namespace OpenNETCF.Windows.Forms
{
    /// <summary>
    /// Specifies the direction used when drawing a gradient.
    /// </summary>
    public enum DrawDirection
    {
        /// <summary>
        /// The gradient is drawn horizontal.
        /// </summary>
        Horizontal = 0,
        /// <summary>
        /// The gradient is drawn vertval.
        /// </summary>
        Vertical = 1,
    }
}

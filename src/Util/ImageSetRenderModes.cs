namespace AudioNote.Util
{
    /// <summary>
    /// Render Mode.
    /// </summary>
    internal enum ImageSetRenderModes
    {
        /// <summary>
        /// Default rendering mode.
        /// </summary>
        Normal,

        /// <summary>
        /// The pixels of the Image specify the Mask for the drawn image.
        /// </summary>
        Mask,

        /// <summary>
        /// The gray pixels of the Image specify the Template for the drawn image.
        /// </summary>
        Template,

        /// <summary>
        /// The non-transparent pixels of the Image specify the ColourTemplate for the drawn image.
        /// </summary>
        ColourTemplate
    }
}

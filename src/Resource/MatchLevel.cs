namespace Sellevia.Automation.Applitools.UFG.Resource
{

    /// <summary>
    /// Level of match to use when comparing results.
    /// </summary>
    public enum MatchLevel
    {
        /// <summary>
        /// Implicitly zero, so an unset MatchLevel field defaults to None.
        /// </summary>
        None,

        Layout,

        Content,

        Strict,

        Exact
    }
}

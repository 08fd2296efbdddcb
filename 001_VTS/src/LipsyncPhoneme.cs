/// <summary>
/// The different speech phonemes that are used in lipsyncing.
/// </summary>
public enum LipsyncPhoneme
{ 
    #pragma warning disable CS1591
    
    /// <summary>
    /// The vowels come first, in declaration order, and S is appended last.
    /// </summary>
    A, 
    I, 
    U, 
    E, 
    O, 

    /// <summary>
    /// Represents the S consonant sound.
    /// </summary>
    S
}

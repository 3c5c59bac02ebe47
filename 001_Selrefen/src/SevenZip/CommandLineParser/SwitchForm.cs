/*
 * Data holders for command-line switch parsing: CommandForm describes one switch by its ID string
 * and whether a postfix string is required, SwitchResult records what was found for a switch, and
 * CommandSubCharsSet lists allowed sub-characters and whether none may be given.
 */
using System;

namespace SevenZip.CommandLineParser
{
  public class SwitchResult
  {
    public bool ThereIs;
    public bool WithMinus;
    /// <summary>
    /// Created non-null, so callers can add postfix strings without checking; items are untyped
    /// objects.
    /// </summary>
    public System.Collections.ArrayList PostStrings = new System.Collections.ArrayList();
    public int PostCharIndex;
    public SwitchResult() { ThereIs = false; }
  }
  /// <summary>
  /// Form of switch: [-]{Char}[PostFix] or {IDChar}[Postfix]
  /// </summary>
  public class CommandForm
  {
    /// <summary>
    /// Is string postfix compulsory
    /// </summary>
    public bool PostStringMode;
    public string IDString = "";
    ///<param name="idString"> Main Switch char. For example "X"</param>
    ///<param name="postStringMode">Is postfix string compulsory</param>
    public CommandForm(string idString, bool postStringMode)
    {
      IDString = idString;
      PostStringMode = postStringMode;
    }
  }

  class CommandSubCharsSet
  {
    public string Chars = "";
    public bool EmptyAllowed;
  }
}

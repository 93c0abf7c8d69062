namespace Nornenia.API
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Text;
  using System.Web.Script.Serialization;

  using Nornenia.Archive;
  using Nornenia.Unify.Common;

  using System.Runtime.Serialization;

  /// <summary>
  /// Represents the usernote group for an item.
  /// </summary>
  [Serializable]
  [DataContract]
  public class ItemNotes
  {
    /// <summary>
    /// Instance singleton of a Json serializer.
    /// </summary>
    private static readonly JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();

    /// <summary>
    /// Initializes a new instance of the <see cref="ItemNotes"/> class.
    /// </summary>
    public ItemNotes()
    {
      // Both collections are created here so Add, Delete and ToString can run on a new instance
      // without null checks; deserialization may still replace them.
      this.comments = new List<UserNote>();
      this.user = new ItemNotesUserInfo();
    }

    /// <summary>
    /// Gets or sets a list of all comments on the item 
    /// or on a comment already attached.
    /// </summary>
    [DataMember]
    public List<UserNote> comments { get; set; }

    /// <summary>
    ///  returns the total comment count recursively count all childrens.
    /// </summary>
    [DataMember]
    public int total_comment { get; set; }

    /// <summary>
    ///  Gets or sets the UserInfo.
    /// </summary>
    [DataMember]
    public ItemNotesUserInfo user { get; set; }

    /// <inheritdoc/>
    public override string ToString()
    {
      // ToStringEx is used for every part so that a null user or comments list still yields text
      // instead of throwing.
      return "user: " + this.user.ToStringEx()
        + ", total_comment: " + this.total_comment.ToStringEx()
        + ", comments: " + this.comments.ToStringEx();
    }

    /// <summary>
    /// Modifies the specified comment base on the comment_id.
    /// </summary>
    /// <param name="comment_id">The comment id.</param>
    /// <param name="new_text">The new text.</param>
    /// <param name="currentUserId">(only) update if passend and equal to created by from <see cref="UserNote.created_by"/></param>
    /// <returns>the modified <see cref="UserNote"/></returns>
    public UserNote Modify(int comment_id, string new_text, int? currentUserId = null)
    {
      // An unknown id is not an error: nothing changes and null is returned to the caller.
      UserNote comment = FindNoteById(comment_id);
      if (comment != null)
      {
        // The author check only runs when a user id is passed; with null any caller may edit any
        // comment.
        if (currentUserId != null)
          if (comment.created_by != currentUserId.Value)
            throw new inPointException(inPointStatus.Security_Object_Access_Denied,
              string.Format("Modify comment by UserId {0} is not possible!", currentUserId.Value));
        comment.text = new_text;
        comment.modified_date = DateTime.UtcNow;
      }
      return comment;
    }

    /// <summary>
    /// Modifies the specified comment base on the comment_id.
    /// </summary>
    /// <param name="comment_id">The comment id.</param>
    /// <param name="toModify">the text of <see cref="UserNote.text"/> and the <see cref="UserNote.type"/> to modify.</param>
    /// <param name="currentUserId">(only) update if passend and equal to created by from <see cref="UserNote.created_by"/></param>
    /// <returns>
    /// the modified <see cref="UserNote" />
    /// </returns>
    public UserNote Modify(int comment_id, UserNote toModify, int? currentUserId = null)
    {
      // Same rules as the text-only overload: unknown id returns null, author check only when
      // currentUserId is given.
      UserNote comment = FindNoteById(comment_id);
      if (comment != null)
      {
        if (currentUserId != null)
          if (comment.created_by != currentUserId.Value)
            throw new inPointException(inPointStatus.Security_Object_Access_Denied,
              string.Format("Modify comment by UserId {0} is not possible!", currentUserId.Value));

        // Only these fields are copied from toModify; comment_id, parent_id, created_by,
        // posted_date and childrens of the stored note stay as they were.
        comment.text = toModify.text;
        comment.modified_date = DateTime.UtcNow;
        comment.type = toModify.type;
        comment.format = toModify.format;
        comment.extras = toModify.extras;
      }
      return comment;
    }

    /// <summary>
    /// Adds the specified UserNote as new note 
    /// befor the other (not childs) comments of the list.
    /// 
    /// </summary>
    /// <param name="un">The un.</param>
    /// <returns>the inserted <see cref="UserNote"/></returns>
    public UserNote Add(UserNote un)
    {
      return Add(0, un);
    }
    /// <summary>
    /// Adds the specified comment as children comment of the related (parent) comment id.
    /// </summary>
    /// <param name="parent_id">The parent id of the <see cref="UserNote"></see>.</param>
    /// <param name="un"> The (new) user note.</param>
    /// <returns>
    /// the UserNote with contains new information like comment_id, posted_date, modified_date
    /// </returns>
    public UserNote Add(int parent_id, UserNote un)
    {
      UserNote parent;
      // Zero means the item itself, so top-level comments keep parent_id 0 and Delete relies on
      // that to look in the root list.
      if (parent_id == 0) // comment to item
      {
        un = CheckAndEnrich(un);
        // New top-level comments go to index 0, so the list is newest first.
        comments.Insert(0, un); // insert at the first place -> visibly first comment! 
      }
      else
      {
        parent = FindNoteById(parent_id);
        if (parent != null) // comment to comment
        {
          // Deserialized notes may lack a children list, so it is created before the reply is
          // appended.
          if (parent.childrens == null) parent.childrens = new List<UserNote>();
          // Replies are appended at the end, so unlike the root list, children stay oldest first.
          un = CheckAndEnrich(un, parent_id);
          parent.childrens.Add(un);
        }
        else // comment to none existing comment? -> null  
        {
          // An unknown parent id does not fail: the note is stored as a top-level comment with
          // parent_id 0, appended at the end rather than inserted first.
          un = CheckAndEnrich(un); //create it but with item parent comment
          comments.Add(un);
        }
      }
      // Every path adds exactly one note, so the counter grows by one; children already present on
      // the passed note are not counted.
      ++total_comment;
      return un;
    }

    /// <summary>
    /// Deletes the comment with the specified comment id together with its children.
    /// </summary>
    /// <param name="comment_id">The comment id.</param>
    /// <param name="currentUserId">(only) delete if passend and equal to created by from <see cref="UserNote.created_by"/></param>
    /// <returns>
    /// true if the comment was found and removed, otherwise false
    /// </returns>
    public bool Delete(int comment_id, int? currentUserId = null)
    {
      UserNote unote = FindNoteById(comment_id);
      if (unote != null)
      {
        // Root comments are removed from the root list; replies must be removed from their
        // parent's children list.
        if (unote.parent_id == 0)
        {
          if (currentUserId != null)
            if (unote.created_by != currentUserId.Value)
              throw new inPointException(inPointStatus.Security_Object_Access_Denied,
                string.Format("Delete comment by UserId {0} is not possible!", currentUserId.Value));

          // The subtracted amount includes the note itself plus all descendants, e.g. a comment
          // with two replies, one of which has a reply, lowers the total by 4.
          total_comment = total_comment - getChildCount(unote);
          var result = comments.Remove(unote);
          return true;
        }
        else
        {
          // If the stored parent_id no longer matches any note, nothing is removed and false is
          // returned.
          var parent = FindNoteById(unote.parent_id);
          if (parent != null)
          {
            if (currentUserId != null)
              if (unote.created_by != currentUserId.Value)
                throw new inPointException(inPointStatus.Security_Object_Access_Denied,
                  string.Format("Delete comment by UserId {0} is not possible!", currentUserId.Value));

            total_comment = total_comment - getChildCount(unote);
            var result = parent.childrens.Remove(unote);
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Serializes the current instance to the corresponding Json string.
    /// </summary>
    /// <returns>The Json string.</returns>
    /// <example>
    /// {"user":{"modified_date":"2015-06-10T17:40:33.29","modified_by":1,"created_date":"2000-01-01T00:00:00","created_by":0}}
    /// </example>
    public string AsJson()
    {
      StringBuilder sb = new StringBuilder();
      jsonSerializer.Serialize(this, sb);
      return sb.ToString();
    }

    /// <summary>
    /// Serializes the current instance to the corresponding Json stream.
    /// </summary> 
    /// <returns>the stream with the Json content</returns>
    public Stream AsStream()
    {
      MemoryStream stream = new MemoryStream();
      // The stream holds UTF-16 text; FromStream reads it with a StreamReader that detects the
      // byte order mark this encoder writes.
      StreamWriter sw = new StreamWriter(stream, new UnicodeEncoding());
      sw.Write(AsJson());
      sw.Flush();
      // Rewound so the caller can read the JSON from the start without seeking.
      stream.Seek(0, SeekOrigin.Begin);
      return stream;
    }

    /// <summary>
    /// Deserializes the specified corresponding Json string to a new instance of the <see cref="ItemNotes"/> class.
    /// </summary>
    /// <param name="json">The Json string.</param>
    /// <returns>An instance of the <see cref="ItemNotes"/> class.</returns>
    public static ItemNotes FromJson(string json)
    {
      return jsonSerializer.Deserialize<ItemNotes>(json);
    }

    /// <summary>
    /// Deserializes the specified corresponding Json stream to a new instance of the <see cref="ItemNotes"/> class.
    /// </summary>   
    /// <param name="stream">The Json stream.</param>
    /// <returns>An instance of the <see cref="ItemNotes"/> class.</returns>
    public static ItemNotes FromStream(Stream stream)
    {
      StreamReader sr = new StreamReader(stream);
      return jsonSerializer.Deserialize<ItemNotes>(sr.ReadToEnd());
    }

    /// <summary>
    ///  Find the note identified by the specified note id.
    /// </summary>
    /// <param name="comment_id">The comment_id to find.</param>
    /// <returns>
    /// the comment if be found or null.
    /// </returns>
    public UserNote FindNoteById(int comment_id)
    {
      return findNoteById(comment_id, comments);
    }

    /// <summary>
    /// Find the note identified by the specified note id in a list of <see cref="UserNote"/>'s.
    /// </summary>
    /// <param name="comment_id">The comment_id to find.</param>
    /// <param name="list">The list.</param>
    /// <returns>the comment if be found or null.</returns>
    private UserNote findNoteById(int comment_id, List<UserNote> list)
    {
      // A null or empty list ends the search, so notes without children are handled like leaves.
      if (list == null || list.Count == 0) return null;
      foreach (UserNote un in list)
      {
        if (un != null)
        {
          // Children are searched before the note itself, depth first; ids are expected to be
          // unique, so the order only matters if they are not.
          UserNote result = findNoteById(comment_id, un.childrens);
          if (result != null) return result;
          if (un.comment_id == comment_id)
            return un;
        }
      }
      return null;
    }

    private UserNote CheckAndEnrich(UserNote un, int parent_id = 0)
    {
      // Ids are the current maximum plus one across the whole tree, e.g. ids 1, 4 and 7 give 8;
      // ids of deleted notes at the top can therefore be reused.
      un.comment_id = GetHighestNoteId() + 1;
      un.parent_id = parent_id;
      un.posted_date = DateTime.UtcNow;
      un.modified_date = DateTime.UtcNow;
      // Every stored note gets a non-null children list, so later replies can be added directly.
      if (un.childrens == null) un.childrens = new List<UserNote>();
      return un;
    }

    public int GetHighestNoteId()
    {
      return getHighestComment_id(comments);
    }
    private int getHighestComment_id(List<UserNote> list)
    {
      int retVal = 0;
      if (list == null || list.Count == 0) return retVal;
      foreach (UserNote un in list)
      {
        if (un != null)
        {
          if (un.comment_id > retVal) retVal = un.comment_id;
          var tmp = getHighestComment_id(un.childrens);
          if (tmp > retVal) retVal = tmp;
        }
      }
      return retVal;
    }

    private int getChildCount(UserNote un)
    {
      // Starts at 1 to count the note itself; a leaf returns 1.
      int retVal = 1;
      if (un == null || un.childrens == null || un.childrens.Count == 0) return retVal;
      foreach (var x in un.childrens)
      {
        //count + 'myself'
        retVal += getChildCount(x);
      }
      return retVal;
    }
  }
}

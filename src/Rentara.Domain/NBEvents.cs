namespace Rentara.Domain
{
    using System;
    using System.Data.Common;

    /// <summary>
    /// The NB on save user event.
    /// </summary>
    public class NBSaveNBUserEventArgs
    {
        #region Public Properties

        /// <summary>
        /// Gets User.
        /// </summary>
        public NBUser User { get; private set; }

        /// <summary>
        /// Gets Cmd.
        /// </summary>
        public DbCommand Cmd { get; private set; }

        /// <summary>
        /// Gets or sets PostSave.
        /// </summary>
        public Action PostSave { get; set; }

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="NBSaveNBUserEventArgs"/> class.
        /// </summary>
        /// <param name="user">
        /// The user.
        /// </param>
        /// <param name="cmd">
        /// The cmd.
        /// </param>
        public NBSaveNBUserEventArgs(NBUser user, DbCommand cmd)
        {
            // User and Cmd are fixed at construction; only PostSave can be replaced afterwards,
            // and it starts unset.
            this.User = user;
            this.Cmd = cmd;
            this.PostSave = null;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The trigger post save.
        /// </summary>
        public void TriggerPostSave()
        {
            // Any exception thrown by the callback is caught and discarded, so TriggerPostSave
            // never throws and a failing post-save action is not reported to the caller.
            try
            {
                // Assigning PostSave with = replaces a callback set earlier; combining with +=
                // keeps both. While it is null, nothing runs.
                if (this.PostSave != null)
                {
                    this.PostSave();
                }
            }
            catch
            {
            }
        }

        #endregion
    }

    /// <summary>
    /// The NB on save user group event.
    /// </summary>
    public class NBSaveNBGroupEventArgs
    {
        #region Public Properties

        /// <summary>
        /// Gets Group.
        /// </summary>
        public NBUserGroup Group { get; private set; }

        /// <summary>
        /// Gets Cmd.
        /// </summary>
        public DbCommand Cmd { get; private set; }

        /// <summary>
        /// Gets or sets PostSave.
        /// </summary>
        public Action PostSave { get; set; }

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="NBSaveNBGroupEventArgs"/> class.
        /// </summary>
        /// <param name="group">
        /// The group.
        /// </param>
        /// <param name="cmd">
        /// The cmd.
        /// </param>
        public NBSaveNBGroupEventArgs(NBUserGroup group, DbCommand cmd)
        {
            // Same rules as the user variant: Group and Cmd are fixed once constructed, and
            // PostSave starts unset.
            this.Group = group;
            this.Cmd = cmd;
            this.PostSave = null;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The trigger post save.
        /// </summary>
        public void TriggerPostSave()
        {
            // Exceptions from the callback are swallowed here as well, so calling this never
            // fails.
            try
            {
                if (this.PostSave != null)
                {
                    this.PostSave();
                }
            }
            catch
            {
            }
        }

        #endregion
    }
}

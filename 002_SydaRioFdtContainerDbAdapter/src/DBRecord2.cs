/*
 * Keeps at most one lock holder for a record and reports lock, unlock and data-change
 * notifications through one shared events object. Lock succeeds only while no holder is stored.
 * Unlock needs a holder, clears it, then raises the unlocked notification. Data-change
 * notifications carry the current holder, which is null while the record is unlocked.
 */
using OEMFDTContainer.Runtime;
using OEMFDTContainer.Runtime.Callbacks;
using OEMFDTContainer.Runtime.ComponentImplementation.Extensions.Cloning;
using SydaRio.FdtContainer.DbAdapter.Exceptions;

namespace SydaRio.FdtContainer.DbAdapter
{
    internal class DBRecord2 : IDBRecord2
    {
        private readonly DBRecordEvents2 _events2;
        private UserInformation _userInformation;

        public DBRecord2()
        {
            _events2 = new DBRecordEvents2();
            _userInformation = null;
        }

        public DBRecordEvents2 Events
        {
            get { return _events2; }
        }

        public bool IsLocked
        {
            // Locked means a holder is stored, so Lock with a null user succeeds and raises the
            // locked notification but leaves the record unlocked.
            get { return _userInformation != null; }
        }

        public bool Lock(UserInformation userInformation, out UserInformation lockedByUser)
        {
            // lockedByUser reports the holder from before the call: null on success, or the
            // existing holder when the lock is refused.
            lockedByUser = _userInformation;
            bool result = false;

            if (!IsLocked)
            {
                _userInformation = userInformation;
                result = true;

                _events2.OnLocked(this, userInformation);
            }

            return result;
        }

        public void Unlock()
        {
            if (!IsLocked)
            {
                throw new UnlockRecordException(DbAdapterResource.UnlockRecordExceptionRecordNotLocked);
            }

            // The holder is saved first so the unlocked notification can still name who held the
            // record after the field is cleared.
            UserInformation savedUser = _userInformation;
            _userInformation = null;

            _events2.OnUnlocked(this, savedUser);
        }

        public void TriggerDataChangedEvent(string changedData, string changeInfo)
        {
            _events2.OnDataChanged(this, _userInformation, changedData, changeInfo);
        }

        protected void RaiseDataChangedEvent()
        {
            // Derived records call this after a change, passing empty change details.
            _events2.OnDataChanged(this, _userInformation, string.Empty, string.Empty);
        }
    }
}

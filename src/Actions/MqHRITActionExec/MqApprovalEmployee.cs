/*
 * Marks an employee active by running an SQL UPDATE through the users data store's ADODB
 * connection, setting Employment_Status on the tblUser row whose nID is the given ID.
 */
#region

using System;
using MqDBTools404;
using MqCenUtilsNET;
using MqCenX20;

#endregion

namespace MqHRITActionExec
{
    partial class MqApproval
    {
        private void SetEmployeeActive(Int32 employeeID, IMqCenApp cenApp)
        {
            object objChanged = null;
            cenDSConnectionReturnEnum conReturn = cenDSConnectionReturnEnum.cenDSADODB;
            CMqDataStore usersDB = MqCenUtils.GetDataStore(cenApp.DataStores, cenDataStoreType.cenDSUsers);
            usersDB.GetConnection(ref conReturn).Execute("UPDATE [tblUser] SET [Employment_Status]=" + Constants.STATE_ACTIVE + " WHERE [nID]=" + employeeID, out objChanged, 0);
        }
    }
}

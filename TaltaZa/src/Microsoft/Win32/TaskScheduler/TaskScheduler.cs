using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;
using System.Xml.Schema;
using System.Xml.Serialization;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;

namespace Microsoft.Win32.TaskScheduler
{
    /// <summary>Reports the status of a COM handler to the Task Scheduler.</summary>
    [ComImport, Guid("EAEC7A8F-27A0-4DDC-8675-14726A01A38A"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), SuppressUnmanagedCodeSecurity]
    public interface ITaskHandlerStatus
    {
        /// <summary>Updates the status from the task.</summary>
        /// <param name="percentComplete">Contains the updated percent complete for the task if <c>fUpdatePercentComplete</c> is <c>VARIANT_TRUE</c>.</param>
        /// <param name="statusMessage">Text message indicating the status of the task. Can be an empty string indicating no change if <c>fUpdateStatus</c> is <c>VARIANT_TRUE</c>.</param>
        void UpdateStatus([In] short percentComplete, [In, MarshalAs(UnmanagedType.BStr)] string statusMessage);
        /// <summary>Called when a task is completed.</summary>
        /// <param name="taskErrCode">Contains the exit code that is retrieved from the task if successful; otherwise, that error code.</param>
        void TaskCompleted([In, MarshalAs(UnmanagedType.Error)] int taskErrCode);
    }
    /// <summary>Combines properties of a trigger that employ a delay setting.</summary>
    public interface ITriggerDelay
    {
        /// <summary>Gets or sets the amount of time between when the task trigger executes and the task action begins to run.</summary>
        TimeSpan Delay { get; set; }
    }
    /// <summary>Combines properties of a trigger that employ a user identifier.</summary>
    public interface ITriggerUserId
    {
        /// <summary>Gets or sets the identifier of the user. Use this to trigger a task when a specific user logs on.</summary>
        string UserId { get; set; }
    }
    /// <summary>Defines which platform the <see cref="PowerShellAction"/> should use.</summary>
    [Flags]
    public enum PowerShellActionPlatformOption
    {
        /// <summary>Never use this platform.</summary>
        Never = 0,
        /// <summary>Use PowerShell version 1.0.</summary>
        Version1 = 1,
        /// <summary>Use PowerShell version 2.0.</summary>
        Version2 = 2,
        /// <summary>Use any version of PowerShell above or equal to 1.0.</summary>
        All = 3
    }
    /// <summary>Quick options for basic triggers.</summary>
    public enum QuickTriggerType
    {
        /// <summary>Specifies that the task start at system startup.</summary>
        Boot,
        /// <summary>Specifies that the task start when the system goes into an idle state.</summary>
        Idle,
        /// <summary>Specifies that the task start when any user logs on.</summary>
        Logon,
        /// <summary>Specifies that the task start when the task is registered.</summary>
        TaskRegistration,
        /// <summary>Specifies that the task start every hour.</summary>
        Hourly,
        /// <summary>Specifies that the task start every day.</summary>
        Daily,
        /// <summary>Specifies that the task start every week.</summary>
        Weekly,
        /// <summary>Specifies that the task start every month.</summary>
        Monthly
    }
    /// <summary>Identifies the type of action that can be performed.</summary>
    public enum TaskActionType
    {
        /// <summary>Obsolete. Not available on versions of Task Scheduler greater than 1.0.</summary>
        ComHandler = 5,
        /// <summary>Executes a command-line operation.</summary>
        Execute = 0,
        /// <summary>Obsolete. Not available on versions of Task Scheduler greater than 1.0.</summary>
        SendEmail = 6,
        /// <summary>Obsolete. Not available on versions of Task Scheduler greater than 1.0.</summary>
        ShowMessage = 7,
    }
    /// <summary>Indicates the task compatibility in the Task Scheduler's programming interface.</summary>
    public enum TaskCompatibility
    {
        /// <summary>Task will only be displayed in the Scheduled Task Folder and can only be configured or viewed on Windows XP and Windows Server 2003. Do <b>not</b> set this value on tasks you want backwards compatibility.</summary>
        AT = 0,
        /// <summary>Tasks are hidden from the Task Scheduler 2.0 namespace.</summary>
        V1 = 1,
        /// <summary>Task uses Task Scheduler 2.0 format. This value should be used by applications developed for Windows Vista and Windows Server 2008.</summary>
        V2 = 2,
        /// <summary>Task uses Task Scheduler 2.0 format. This value should be used by applications developed for Windows 7 and Windows Server 2008 R2.</summary>
        V2_1 = 3,
        /// <summary>Task uses Task Scheduler 2.0 format. This value should be used by applications developed for Windows 8 and Windows Server 2012.</summary>
        V2_2 = 4,
        /// <summary>Task uses Task Scheduler 2.0 format. This value should be used by applications developed for Windows 8.1 and Windows Server 2012 R2.</summary>
        V2_3 = 5
    }
    /// <summary>Declares flag values indicating options when registering or updating a task.</summary>
    public enum TaskCreation
    {
        /// <summary>The Task Scheduler registers the task as a new task.</summary>
        Create = 0x02,
        /// <summary>The Task Scheduler either registers the task as a new task or as an updated version if the task already exists. Equivalent to <see cref="Create"/> | <see cref="Update"/>.</summary>
        CreateOrUpdate = 0x06,
        /// <summary>The Task Scheduler disables the existing task.</summary>
        Disable = 0x08,
        /// <summary>The Task Scheduler does not add the SE_TASK_SECURITY_DESCRIPTOR_BUILTIN_USERS_READ_ACCESS (built-in "Users") ACE in the discretionary access control list of the created task.</summary>
        DontAddPrincipalAce = 0x10,
        /// <summary>The Task Scheduler ignores all registration triggers defined in the task.</summary>
        IgnoreRegistrationTriggers = 0x20,
        /// <summary>The Task Scheduler updates the existing task.</summary>
        Update = 0x04,
        /// <summary>The Task Scheduler checks if the task can be created without actually creating it.</summary>
        ValidateOnly = 0x01
    }
    /// <summary>Defines how multiple instances of tasks are handled.</summary>
    public enum TaskInstancesPolicy
    {
        /// <summary>Starts new instance while an existing instance of the task is running. See <see href="http://msdn.microsoft.com/en-us/library/windows/desktop/aa383502.aspx#TASK_INSTANCES_PARALLEL">TASK_INSTANCES_PARALLEL</see>.</summary>
        Parallel = 0,
        /// <summary>Starts a new instance of the task after all other instances of the task are complete. See <see href="http://msdn.microsoft.com/en-us/library/windows/desktop/aa383502.aspx#TASK_INSTANCES_QUEUE">TASK_INSTANCES_QUEUE</see>.</summary>
        Queue,
        /// <summary>Does not start a new instance while an existing instance of the task is running. See <see href="http://msdn.microsoft.com/en-us/library/windows/desktop/aa383502.aspx#TASK_INSTANCES_IGNORE_NEW">TASK_INSTANCES_IGNORE_NEW</see>.</summary>
        IgnoreNew,
        /// <summary>Stops an existing instance of the task before it starts a new instance. See <see href="http://msdn.microsoft.com/en-us/library/windows/desktop/aa383502.aspx#TASK_INSTANCES_STOP_EXISTING">TASK_INSTANCES_STOP_EXISTING</see>.</summary>
        StopExisting
    }
    /// <summary>Defines which logon token is used to create processes to run the tasks for this principal.</summary>
    public enum TaskProcessTokenSidType
    {
        /// <summary>No changes are made to the groups of the process token.</summary>
        None = 0,
        /// <summary>A SID derived from the task name is added to the groups of the process token, and its default discretionary access control list (DACL) is restricted accordingly.</summary>
        Unrestricted,
        /// <summary>The Task Scheduler applies its default settings to the process token.</summary>
        Default
    }
    /// <summary>Security rights for a task.</summary>
    [Flags]
    public enum TaskRights
    {
        /// <summary>Includes STANDARD_RIGHTS_REQUIRED in addition to all rights defined for reading, writing, or executing a task.</summary>
        FullControl = 0x1F01FF,
        /// <summary>Includes STANDARD_RIGHTS_WRITE, FILE_WRITE_DATA, FILE_WRITE_EA, FILE_WRITE_ATTRIBUTES, and FILE_APPEND_DATA.</summary>
        Write = 0x120116,
        /// <summary>Includes STANDARD_RIGHTS_READ, FILE_READ_DATA, FILE_READ_EA, FILE_READ_ATTRIBUTES, and SYNCHRONIZE.</summary>
        Read = 0x120089,
        /// <summary>Includes STANDARD_RIGHTS_EXECUTE, FILE_READ_DATA, FILE_READ_EA, FILE_READ_ATTRIBUTES, and SYNCHRONIZE.</summary>
        Execute = 0x120089,
        /// <summary>Right to use the object for synchronization. Enables a process to wait until the task is in the specified state.</summary>
        Synchronize = 0x100000,
        /// <summary>Right to change the owner in the security descriptor of the task.</summary>
        TakeOwnership = 0x80000,
        /// <summary>Right to modify the discretionary access control list (DACL) in the security descriptor of the task.</summary>
        ChangePermissions = 0x40000,
        /// <summary>Right to open and read the DACL in the security descriptor of the task.</summary>
        ReadPermissions = 0x20000,
        /// <summary>Right to delete a task.</summary>
        Delete = 0x10000,
        /// <summary>Right to open the task using a write-attributes access mask.</summary>
        WriteAttributes = 0x0100,
        /// <summary>Right to open the task using a read-attributes access mask.</summary>
        ReadAttributes = 0x0080,
        /// <summary>Right to delete child tasks of the task.</summary>
        DeleteChild = 0x0040,
        /// <summary>Right to open the task using an execute access mask.</summary>
        ExecuteFile = 0x0020,
        /// <summary>Right to open the task using a write-extended-attributes access mask.</summary>
        WriteExtendedAttributes = 0x0010,
        /// <summary>Right to open the task using a read-extended-attributes access mask.</summary>
        ReadExtendedAttributes = 0x0008,
        /// <summary>Right to open a file using an append access mask.</summary>
        AppendData = 0x0004,
        /// <summary>Right to open the task using a write access mask.</summary>
        WriteData = 0x0002,
        /// <summary>Right to open the task using a read access mask.</summary>
        ReadData = 0x0001,
    }
    /// <summary>Defines flags that control the running of a task.</summary>
    [Flags]
    public enum TaskRunFlags
    {
        /// <summary>The task is run with all flags ignored.</summary>
        NoFlags = 0,
        /// <summary>The task is run using the security context of the interactive user.</summary>
        AsSelf = 0x0001,
        /// <summary>The task is run ignoring all constraints. This includes ignoring the task's stop if it runs too long setting and Task Scheduler's battery power restrictions.</summary>
        IgnoreConstraints = 0x0002,
        /// <summary>The task is run in the context of the user's session specified by a session identifier.</summary>
        UseSessionId = 0x0004,
        /// <summary>The task is run in the context of the user represented by the user's security identifier specified by the task's <see cref="TaskPrincipal.UserId"/> property.</summary>
        UserSID = 0x0008,
    }
    /// <summary>Defines which privileges to use when running a task's actions.</summary>
    public enum TaskRunLevel
    {
        /// <summary>Tasks will be run with the least privileges.</summary>
        [XmlEnum("LeastPrivilege")]
        LUA = 0,
        /// <summary>Tasks will be run with the highest privileges.</summary>
        [XmlEnum("HighestAvailable")]
        Highest = 1
    }
    /// <summary>Contains the Terminal Services session change types.</summary>
    public enum TaskSessionStateChangeType
    {
        /// <summary>Terminal Services console connect state change.</summary>
        ConsoleConnect = 1,
        /// <summary>Terminal Services console disconnect state change.</summary>
        ConsoleDisconnect,
        /// <summary>Terminal Services remote connection state change.</summary>
        RemoteConnect,
        /// <summary>Terminal Services remote disconnection state change.</summary>
        RemoteDisconnect,
        /// <summary>Terminal Services session locked state change.</summary>
        SessionLock = 7,
        /// <summary>Terminal Services session unlocked state change.</summary>
        SessionUnlock
    }
    /// <summary>Attribute flags for task security.</summary>
    [Flags]
    public enum TaskSetSecurityOptions
    {
        /// <summary>No option is set.</summary>
        None = 0,
        /// <summary>The Task Scheduler does not add the default ACE to the discretionary access control list.</summary>
        DontAddPrincipalAce = 0x10,
    }
    /// <summary>Defines the states that a registered task can be in.</summary>
    public enum TaskState
    {
        /// <summary>The state of the task is unknown.</summary>
        Unknown,
        /// <summary>The task is registered but is disabled and no instances of the task are queued or running. The task cannot be run until it is enabled.</summary>
        Disabled,
        /// <summary>Instances of the task are queued.</summary>
        Queued,
        /// <summary>The task is ready to be executed, but no instances are queued or running.</summary>
        Ready,
        /// <summary>One or more instances of the task are running. Multiple instances of the task will exist only if <see cref="TaskSettings.MultipleInstances"/> does not equal <see cref="TaskInstancesPolicy.IgnoreNew"/>.</summary>
        Running,
    }
    /// <summary>Indicates week of the month.</summary>
    [Flags]
    public enum WhichWeek : short
    {
        /// <summary>First week of the month.</summary>
        FirstWeek = 1,
        /// <summary>Second week of the month.</summary>
        SecondWeek = 2,
        /// <summary>Third week of the month.</summary>
        ThirdWeek = 4,
        /// <summary>Fourth week of the month.</summary>
        FourthWeek = 8,
        /// <summary>Last week of the month.</summary>
        LastWeek = 0x10,
        /// <summary>Every week of the month.</summary>
        AllWeeks = FirstWeek | SecondWeek | ThirdWeek | FourthWeek | LastWeek
    }
}

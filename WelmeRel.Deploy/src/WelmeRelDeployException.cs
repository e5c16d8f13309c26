/*
 * Defines a deployment exception that carries a language key next to its message, plus a catalogue
 * of predefined keys and a static helper that logs an exception chain. Each constructor sets the
 * key in one of three ways. It derives the key from the runtime type name, takes it from the
 * caller, or leaves it null. LanguageKey then exposes that key read-only. The predefined keys are
 * plain strings grouped by operation, meant to be passed to the key-taking constructors.
 * LogInnerExceptions needs no instance and writes each link of a chain through one shared class
 * logger.
 */
using System;

using NLog;

using WelmeRel.Deploy;

namespace WelmeRel.Deploy
{
    /// <summary>
    /// Static members, including the shared logger below, never form part of a serialized
    /// instance's state.
    /// </summary>
    [Serializable()]
    public class WelmeRelDeployException : Exception
    {
        /// <summary>
        /// One logger instance is shared by all exceptions of this type in the process. It is named
        /// after this class because that is where GetCurrentClassLogger is called. Only
        /// LogInnerExceptions writes to it.
        /// </summary>
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Holds the key returned by LanguageKey. It is written only in constructors, so it cannot
        /// change after construction. It stays null for the inner-exception constructor and when
        /// bSetLangKey is false.
        /// </summary>
        private string m_strLangKey;
        /// <summary>
        /// Set only by the three-argument constructor and null after every other constructor. Its
        /// text is independent of the base Message, which always holds strMessage.
        /// </summary>
        private string m_strTranslatedMessage;

        /// <summary>
        /// Exposed as a get-only property, so callers cannot reassign it. It returns the same
        /// one-character string on each read.
        /// </summary>
        public static string EXCEPTION_KEY_SEPARATOR
        {
            get { return "#"; }
        }

        /// <summary>
        /// Pre defined language keys
        /// 
        /// Some are overkill and not used.
        /// 
        /// They are logged into reports. REMOVING or CHANGING these will break
        /// reports for end user.
        /// </summary>
        public static class PredefinedLangKeys
        {
            //Send
            //Send DB
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_SEND_SCAN_SET_REPOSITORY_URL = "EX_WELMERELDEPLOYEXCEPTION_SEND_SCAN_SET_REPOSITORY_URL";
            /// <summary>
            /// These are static readonly fields rather than const, so dependent code reads the
            /// value at run time instead of copying it in at compile time. For nearly every entry
            /// the value spells out the field name exactly. None of them equals the key that the
            /// single-string constructor derives for this class, "EX_WELMERELDEPLOYEXCEPTION",
            /// because each predefined key adds a suffix after it.
            /// </summary>
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_SEND_SCAN_DEPLOYPACKAGES = "EX_WELMERELDEPLOYEXCEPTION_SEND_SCAN_DEPLOYPACKAGES";
            /// <summary>
            /// Keys in this group start with EX_WELMERELDEPLOYEXCEPTION_SEND_. Code that filters
            /// reports by that prefix picks up this whole group but not the later CMD_ or
            /// EX_DEPLOY_OPERATION_ groups.
            /// </summary>
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_SEND_INSTALL_DEPLOYPACKAGE = "EX_WELMERELDEPLOYEXCEPTION_SEND_INSTALL_DEPLOYPACKAGE";
            //Send Web Services
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_SEND_UPGRADE_SERVER = "EX_WELMERELDEPLOYEXCEPTION_SEND_UPGRADE_SERVER";
            /// <summary>
            /// Each key is a separate string even where two operations look alike, so each needs
            /// its own entry wherever keys are translated or matched.
            /// </summary>
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_SEND_UPGRADE_DEPLOYPACKAGE = "EX_WELMERELDEPLOYEXCEPTION_SEND_UPGRADE_DEPLOYPACKAGE";
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_SEND_UNINSTALL_DEPLOYPACKAGE = "EX_WELMERELDEPLOYEXCEPTION_SEND_UNINSTALL_DEPLOYPACKAGE";
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_SEND_BACKUP_DEPLOYPACKAGE = "EX_WELMERELDEPLOYEXCEPTION_SEND_BACKUP_DEPLOYPACKAGE";
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_SEND_RESTORE_BACKUP_DEPLOYPACKAGE = "EX_WELMERELDEPLOYEXCEPTION_SEND_RESTORE_BACKUP_DEPLOYPACKAGE";
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_SEND_DELETE_DEPLOYPACKAGE = "EX_WELMERELDEPLOYEXCEPTION_SEND_DELETE_DEPLOYPACKAGE";
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_SEND_DELETE_DEPLOYPACKAGEFILES = "EX_WELMERELDEPLOYEXCEPTION_SEND_DELETE_DEPLOYPACKAGEFILES";
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_SEND_SET_DEPLOYPACKAGE_INSTALLSTATUS = "EX_WELMERELDEPLOYEXCEPTION_SEND_SET_DEPLOYPACKAGE_INSTALLSTATUS";
            /// <summary>
            /// Keys are compared by text, not by field. Two fields with the same value would be
            /// indistinguishable in a report, so a new key needs a value not already used in this
            /// class.
            /// </summary>
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_SEND_COPY_DIRECTORY = "EX_WELMERELDEPLOYEXCEPTION_SEND_COPY_DIRECTORY";

            //Repository Client
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_SEARCH_REPOSITORY = "EX_WELMERELDEPLOYEXCEPTION_SEARCH_REPOSITORY";
            /// <summary>
            /// Key for a failed web request from the repository client. It is separate from the
            /// CMD_ and EX_DEPLOY_OPERATION_ HTTP keys further down.
            /// </summary>
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_REPOSITORY_WEB_REQUEST = "EX_WELMERELDEPLOYEXCEPTION_REPOSITORY_WEB_REQUEST";

            //UpdateServer webservice
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_SEARCH_REPOSITORY_SERVER_UPGRADE = "EX_WELMERELDEPLOYEXCEPTION_SEARCH_REPOSITORY_SERVER_UPGRADE";
            /// <summary>
            /// Paired with the key above it for the server-upgrade lookups. Both keep the common
            /// EX_WELMERELDEPLOYEXCEPTION_ prefix.
            /// </summary>
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_GET_REGISTERED_SERVER_UPGRADE_DEPLOY_PACKAGE = "EX_WELMERELDEPLOYEXCEPTION_GET_REGISTERED_SERVER_UPGRADE_DEPLOY_PACKAGE";

            //Unknown Errors
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_UNKNOWN = "EX_WELMERELDEPLOYEXCEPTION_UNKNOWN";

            //DB Commands
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_GET_REGISTERED_DEPLOYPACKAGES = "EX_WELMERELDEPLOYEXCEPTION_GET_REGISTERED_DEPLOYPACKAGES";
            /// <summary>
            /// The singular and plural GET_REGISTERED keys differ only by the trailing S. Matching
            /// on a prefix of one would also match the other.
            /// </summary>
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_GET_REGISTERED_DEPLOYPACKAGE = "EX_WELMERELDEPLOYEXCEPTION_GET_REGISTERED_DEPLOYPACKAGE";
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_GET_DEPLOYPACKAGE_FILES = "EX_WELMERELDEPLOYEXCEPTION_GET_DEPLOYPACKAGE_FILES";

            /// <summary>
            /// As in the neighbouring keys, the value repeats the field name verbatim, so a key
            /// seen in a report leads straight back to this field.
            /// </summary>
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_GET_REGISTERED_SCRIPTPLUGINS = "EX_WELMERELDEPLOYEXCEPTION_GET_REGISTERED_SCRIPTPLUGINS";

            //Send Operations
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_SEND_DOWNLOAD_UNZIP = "EX_WELMERELDEPLOYEXCEPTION_SEND_DOWNLOAD_UNZIP";

            //Send ScriptPlugin Activation
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_GET_SCRIPTPLUGINAPPS_BY_VIRTUAL_PATH = "EX_WELMERELDEPLOYEXCEPTION_GET_SCRIPTPLUGINAPPS_BY_VIRTUAL_PATH";
            /// <summary>
            /// Second key in the script-plugin activation pair. It shares the
            /// EX_WELMERELDEPLOYEXCEPTION_ prefix with its neighbours.
            /// </summary>
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_ACTIVATE_SCRIPTPLUGIN_IN_APPLICATIONS = "EX_WELMERELDEPLOYEXCEPTION_ACTIVATE_SCRIPTPLUGIN_IN_APPLICATIONS";
                        
            //DB Repository URLs
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_GET_REPOSITORY_URLS = "EX_WELMERELDEPLOYEXCEPTION_GET_REPOSITORY_URLS";
            /// <summary>
            /// The save and delete keys for repository URLs sit beside the GET_REPOSITORY_URLS key.
            /// All three are distinct strings.
            /// </summary>
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_SAVE_REPOSITORY_URL = "EX_WELMERELDEPLOYEXCEPTION_SAVE_REPOSITORY_URL";
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_DELETE_REPOSITORY_URL = "EX_WELMERELDEPLOYEXCEPTION_DELETE_REPOSITORY_URL";

            //cmd queue status
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_SEND_CMDQUEUESTATUS = "EX_WELMERELDEPLOYEXCEPTION_SEND_CMDQUEUESTATUS";
            /// <summary>
            /// READ and SEND variants exist for the command queue status, so reports can tell which
            /// direction failed.
            /// </summary>
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_READ_CMDQUEUESTATUS = "EX_WELMERELDEPLOYEXCEPTION_READ_CMDQUEUESTATUS";

            /// <summary>
            /// Standalone key for a device that already has a pending command. It sits outside the
            /// two queue-status keys above.
            /// </summary>
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_INSTALLER_DEVICE_HAS_PENDING_COMMAND = "EX_WELMERELDEPLOYEXCEPTION_INSTALLER_DEVICE_HAS_PENDING_COMMAND";

            //repository server web service
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_ARGUMENT_REPOSITORY_URL = "EX_WELMERELDEPLOYEXCEPTION_ARGUMENT_REPOSITORY_URL";
            /// <summary>
            /// Like every field here, this is a public static readonly string, so it is shared by
            /// all code that references it.
            /// </summary>
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_GET_DEPLOY_REPOSITORY_URL = "EX_WELMERELDEPLOYEXCEPTION_GET_DEPLOY_REPOSITORY_URL";
            /// <summary>
            /// General key for a null parameter. The parameter's name is not part of the key, so it
            /// has to travel in the exception message.
            /// </summary>
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_PARAMETER_NULL = "EX_WELMERELDEPLOYEXCEPTION_PARAMETER_NULL";

            /// <summary>
            /// Key for sending the execute-deploy-operations command. Its value matches its field
            /// name.
            /// </summary>
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_SEND_EXECUTE_DEPLOY_OPERATIONS_COMMAND = "EX_WELMERELDEPLOYEXCEPTION_SEND_EXECUTE_DEPLOY_OPERATIONS_COMMAND";

            public static readonly string EX_WELMERELDEPLOYEXCEPTION_REPOSITORY_SERVER_VERSION_NOT_FOUND = "EX_WELMERELDEPLOYEXCEPTION_REPOSITORY_SERVER_VERSION_NOT_FOUND";
            /// <summary>
            /// Separate from ARGUMENT_REPOSITORY_URL above. An invalid URL and a bad argument
            /// produce different keys in reports.
            /// </summary>
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_INVALID_REPOSITORY_URL = "EX_WELMERELDEPLOYEXCEPTION_INVALID_REPOSITORY_URL";

            // Deploy Dependency Validator
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_INSTALL_DEPENDENCY_VALIDATION = "EX_WELMERELDEPLOYEXCEPTION_INSTALL_DEPENDENCY_VALIDATION";

            /// <summary>
            /// These three keys close the EX_WELMERELDEPLOYEXCEPTION_ group before the
            /// EX_DEPLOYOPERATIONEXECUTER_ keys begin.
            /// </summary>
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_GET_INSTALLABLE_DEPLOYPACKAGES = "EX_WELMERELDEPLOYEXCEPTION_GET_INSTALLABLE_DEPLOYPACKAGES";
            /// <summary>
            /// Key for a failed retrieval of packages marked OEM. It stands separate from the
            /// installable-packages key above.
            /// </summary>
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_GET_OEM_DEPLOY_PACKAGES = "EX_WELMERELDEPLOYEXCEPTION_GET_OEM_DEPLOY_PACKAGES";
            /// <summary>
            /// Key for a failed support-days lookup. It is unrelated to the VALIDATE_SUPPORT keys
            /// near the end of the class.
            /// </summary>
            public static readonly string EX_WELMERELDEPLOYEXCEPTION_GET_SUPPORT_DAYS_LEFT = "EX_WELMERELDEPLOYEXCEPTION_GET_SUPPORT_DAYS_LEFT";

            /// <summary>
            /// Keys with the EX_DEPLOYOPERATIONEXECUTER_ prefix do not share the
            /// EX_WELMERELDEPLOYEXCEPTION_ prefix. Code that groups keys by prefix needs to handle
            /// both.
            /// </summary>
            public static readonly string EX_DEPLOYOPERATIONEXECUTER_ARGUMENT = "EX_DEPLOYOPERATIONEXECUTER_ARGUMENT";
            /// <summary>
            /// Part of the EX_DEPLOYOPERATIONEXECUTER_ group described above.
            /// </summary>
            public static readonly string EX_DEPLOYOPERATIONEXECUTER_BUSY = "EX_DEPLOYOPERATIONEXECUTER_BUSY";
            /// <summary>
            /// The ASYNC and SYNC variants are distinct keys, so each execution mode reports
            /// separately.
            /// </summary>
            public static readonly string EX_DEPLOYOPERATIONEXECUTER_DIDNOTEXECUTE_ASYNC = "EX_DEPLOYOPERATIONEXECUTER_DIDNOTEXECUTE_ASYNC";
            public static readonly string EX_DEPLOYOPERATIONEXECUTER_DIDNOTEXECUTE_SYNC = "EX_DEPLOYOPERATIONEXECUTER_DIDNOTEXECUTE_SYNC";
            

            //CMD
            //CMD DeployOperations
            public static readonly string CMD_EX_WELMERELDEPLOYEXCEPTION_SCAN_DEPLOYPACKAGES = "CMD_EX_WELMERELDEPLOYEXCEPTION_SCAN_DEPLOYPACKAGES";
            /// <summary>
            /// CMD_EX_WELMERELDEPLOYEXCEPTION_UNZIP and EX_DEPLOY_OPERATION_DOWNLOAD_UNZIP_UNZIP
            /// are distinct strings, so each needs its own translation entry.
            /// </summary>
            public static readonly string CMD_EX_WELMERELDEPLOYEXCEPTION_UNZIP = "CMD_EX_WELMERELDEPLOYEXCEPTION_UNZIP";
            /// <summary>
            /// The CMD_ keys start with a further prefix, CMD_, before EX_WELMERELDEPLOYEXCEPTION_.
            /// A search for keys starting with EX_ misses this whole group.
            /// </summary>
            public static readonly string CMD_EX_WELMERELDEPLOYEXCEPTION_URINOTZIPFILE = "CMD_EX_WELMERELDEPLOYEXCEPTION_URINOTZIPFILE";
            /// <summary>
            /// Counterpart of EX_DEPLOY_OPERATION_DOWNLOAD_UNZIP_DOWNLOADMANAGERBUSY further down.
            /// As with the UNZIP pair noted above, the two are different strings.
            /// </summary>
            public static readonly string CMD_EX_WELMERELDEPLOYEXCEPTION_DOWNLOADMANAGERBUSY = "CMD_EX_WELMERELDEPLOYEXCEPTION_DOWNLOADMANAGERBUSY";
            /// <summary>
            /// The HTTPWEBREQUEST, HTTPWEBRESPONSE and WRITEWEBRESPONSE keys split one download
            /// into three failure points: sending the request, getting the response, and writing
            /// it.
            /// </summary>
            public static readonly string CMD_EX_WELMERELDEPLOYEXCEPTION_HTTPWEBREQUEST = "CMD_EX_WELMERELDEPLOYEXCEPTION_HTTPWEBREQUEST";
            public static readonly string CMD_EX_WELMERELDEPLOYEXCEPTION_HTTPWEBRESPONSE = "CMD_EX_WELMERELDEPLOYEXCEPTION_HTTPWEBRESPONSE";
            public static readonly string CMD_EX_WELMERELDEPLOYEXCEPTION_WRITEWEBRESPONSE = "CMD_EX_WELMERELDEPLOYEXCEPTION_WRITEWEBRESPONSE";
            /// <summary>
            /// Key for a failure while raising the download-and-unzip completed event. It is
            /// separate from the download failures above.
            /// </summary>
            public static readonly string CMD_EX_WELMERELDEPLOYEXCEPTION_RAISE_DOWNLOADUNZIP_COMPLETED_EVENT = "CMD_EX_WELMERELDEPLOYEXCEPTION_RAISE_DOWNLOADUNZIP_COMPLETED_EVENT";
            public static readonly string CMD_EX_WELMERELDEPLOYEXCEPTION_DOWNLOADUNZIP_SEND_ASYNC_REQUEST = "CMD_EX_WELMERELDEPLOYEXCEPTION_DOWNLOADUNZIP_SEND_ASYNC_REQUEST";
            
            /// <summary>
            /// Three keys that read alike, NO_INSTALL_STEPS, NO_DEPLOY_STEPS_FOUND and
            /// INSTALL_NO_STEPS_FOUND, are separate strings. A report shows whichever one the
            /// throwing code chose.
            /// </summary>
            public static readonly string CMD_EX_WELMERELDEPLOYEXCEPTION_NO_INSTALL_STEPS = "CMD_EX_WELMERELDEPLOYEXCEPTION_NO_INSTALL_STEPS";
            public static readonly string CMD_EX_WELMERELDEPLOYEXCEPTION_NO_DEPLOY_STEPS_FOUND = "CMD_EX_WELMERELDEPLOYEXCEPTION_NO_DEPLOY_STEPS_FOUND";
            public static readonly string CMD_EX_WELMERELDEPLOYEXCEPTION_INSTALL_NO_STEPS_FOUND = "CMD_EX_WELMERELDEPLOYEXCEPTION_INSTALL_NO_STEPS_FOUND";
            /// <summary>
            /// NOT_FOUND and OUT_OF_SYNC are distinct outcomes for a deploy package lookup, each
            /// with its own key.
            /// </summary>
            public static readonly string CMD_EX_WELMERELDEPLOYEXCEPTION_DEPLOYPACKAGE_NOT_FOUND = "CMD_EX_WELMERELDEPLOYEXCEPTION_DEPLOYPACKAGE_NOT_FOUND";
            public static readonly string CMD_EX_WELMERELDEPLOYEXCEPTION_DEPLOYPACKAGE_OUT_OF_SYNC = "CMD_EX_WELMERELDEPLOYEXCEPTION_DEPLOYPACKAGE_OUT_OF_SYNC";
            public static readonly string CMD_EX_WELMERELDEPLOYEXCEPTION_DEPLOYOPERATION_NOT_FOUND = "CMD_EX_WELMERELDEPLOYEXCEPTION_DEPLOYOPERATION_NOT_FOUND";
            /// <summary>
            /// Key for an operation that was found but could not be loaded. It is separate from
            /// DEPLOYOPERATION_NOT_FOUND just above.
            /// </summary>
            public static readonly string CMD_EX_WELMERELDEPLOYEXCEPTION_DEPLOYOPERATION_ILOADABLE_COULD_NOT_BE_LOADED = "CMD_EX_WELMERELDEPLOYEXCEPTION_DEPLOYOPERATION_ILOADABLE_COULD_NOT_BE_LOADED";

            /// <summary>
            /// Key for data received from a device that is not recognised.
            /// </summary>
            public static readonly string CMD_EX_WELMERELDEPLOYEXCEPTION_UNKNOWN_DATA_FROM_DEVICE = "CMD_EX_WELMERELDEPLOYEXCEPTION_UNKNOWN_DATA_FROM_DEVICE";

            /// <summary>
            /// One key covers setting both the server version and the package version. The
            /// EX_DEPLOY_OPERATION_ group later has a separate key for each.
            /// </summary>
            public static readonly string CMD_EX_WELMERELDEPLOYEXCEPTION_SET_DEPLOYPACKAGE_SERVER_AND_PACKAGE_VERSION = "CMD_EX_WELMERELDEPLOYEXCEPTION_SET_DEPLOYPACKAGE_SERVER_AND_PACKAGE_VERSION";
            public static readonly string CMD_EX_WELMERELDEPLOYEXCEPTION_BACKUP_DESTINATION_DIRECTORY = "CMD_EX_WELMERELDEPLOYEXCEPTION_BACKUP_DESTINATION_DIRECTORY";

            //CMD Follower Operations
            public static readonly string CMD_EX_WELMERELDEPLOYEXCEPTION_UPGRADE_SERVER_DEPLOY_PACKAGE_STEP = "CMD_EX_WELMERELDEPLOYEXCEPTION_UPGRADE_SERVER_DEPLOY_PACKAGE_STEP";
            /// <summary>
            /// Key for a failure in a step treated as critical. It sits with the follower-operation
            /// keys.
            /// </summary>
            public static readonly string CMD_EX_WELMERELDEPLOYEXCEPTION_CRITICAL_STEP = "CMD_EX_WELMERELDEPLOYEXCEPTION_CRITICAL_STEP";
            /// <summary>
            /// The two STEP_NOT_MAPPED keys separate installer-device steps from CMD steps that
            /// have no mapping.
            /// </summary>
            public static readonly string CMD_EX_WELMERELDEPLOYEXCEPTION_INSTALLER_DEVICE_STEP_NOT_MAPPED = "CMD_EX_WELMERELDEPLOYEXCEPTION_INSTALLER_DEVICE_STEP_NOT_MAPPED";
            public static readonly string CMD_EX_WELMERELDEPLOYEXCEPTION_CMD_STEP_NOT_MAPPED = "CMD_EX_WELMERELDEPLOYEXCEPTION_CMD_STEP_NOT_MAPPED";
            /// <summary>
            /// This is one of the longest keys in the class. Any fixed-width storage or display for
            /// keys must allow for values of this length.
            /// </summary>
            public static readonly string CMD_EX_WELMERELDEPLOYEXCEPTION_DEPLOY_PACKAGE_ID_NOT_AMONG_SERVER_UPGRADE_DEPLOY_PACKAGES = "CMD_EX_WELMERELDEPLOYEXCEPTION_DEPLOY_PACKAGE_ID_NOT_AMONG_SERVER_UPGRADE_DEPLOY_PACKAGES";

            /// <summary>
            /// The uninstall counterpart to the install no-steps keys above.
            /// </summary>
            public static readonly string CMD_EX_WELMERELDEPLOYEXCEPTION_UNINSTALL_NO_STEPS_FOUND = "CMD_EX_WELMERELDEPLOYEXCEPTION_UNINSTALL_NO_STEPS_FOUND";
            /// <summary>
            /// Unlike EX_WELMERELDEPLOYEXCEPTION_SEND_SET_DEPLOYPACKAGE_INSTALLSTATUS, this value
            /// has no underscores between the words, so the two never match each other.
            /// </summary>
            public static readonly string CMD_EX_WELMERELDEPLOYEXCEPTION_SETDEPLOYPACKAGEINSTALLSTATUS = "CMD_EX_WELMERELDEPLOYEXCEPTION_SETDEPLOYPACKAGEINSTALLSTATUS";
            public static readonly string CMD_EX_WELMERELDEPLOYEXCEPTION_DELETE_DEPLOYPACKAGE_FILES = "CMD_EX_WELMERELDEPLOYEXCEPTION_DELETE_DEPLOYPACKAGE_FILES";

            /// <summary>
            /// The two BACKUP keys separate a missing backup path from a failure during the backup
            /// itself.
            /// </summary>
            public static readonly string CMD_EX_WELMERELDEPLOYEXCEPTION_BACKUP_NO_PATH_PROVIDED = "CMD_EX_WELMERELDEPLOYEXCEPTION_BACKUP_NO_PATH_PROVIDED";
            public static readonly string CMD_EX_WELMERELDEPLOYEXCEPTION_BACKUP_DEPLOY_PACKAGE = "CMD_EX_WELMERELDEPLOYEXCEPTION_BACKUP_DEPLOY_PACKAGE";

            /// <summary>
            /// These four COPY_DIRECTORY keys have EX_DEPLOY_OPERATION_COPY_DIRECTORY_ counterparts
            /// below. Only the CMD_ form is listed with MISSING_DIRECTORY_PATHS.
            /// </summary>
            public static readonly string CMD_EX_WELMERELDEPLOYEXCEPTION_COPY_DIRECTORY_SOURCE_DOES_NOT_EXIST = "CMD_EX_WELMERELDEPLOYEXCEPTION_COPY_DIRECTORY_SOURCE_DOES_NOT_EXIST";
            public static readonly string CMD_EX_WELMERELDEPLOYEXCEPTION_COPY_DIRECTORY_COPY = "CMD_EX_WELMERELDEPLOYEXCEPTION_COPY_DIRECTORY_COPY";
            public static readonly string CMD_EX_WELMERELDEPLOYEXCEPTION_COPY_DIRECTORY_COPY_DOES_NOT_VALIDATE = "CMD_EX_WELMERELDEPLOYEXCEPTION_COPY_DIRECTORY_COPY_DOES_NOT_VALIDATE";
            public static readonly string CMD_EX_WELMERELDEPLOYEXCEPTION_COPY_DIRECTORY_MISSING_DIRECTORY_PATHS = "CMD_EX_WELMERELDEPLOYEXCEPTION_COPY_DIRECTORY_MISSING_DIRECTORY_PATHS";

            //CMD DeployOperations
            ///////// CMD BASED DEPLOY OPERATIONS ///////////
            public static readonly string EX_DEPLOY_OPERATION_PARAMETER_MISSING = "EX_DEPLOY_OPERATION_PARAMETER_MISSING";

            /// <summary>
            /// Keys from here on use the EX_DEPLOY_OPERATION_ prefix, which shares neither the
            /// EX_WELMERELDEPLOYEXCEPTION_ nor the EX_DEPLOYOPERATIONEXECUTER_ stem. Code grouping
            /// by prefix therefore has this third family to handle as well.
            /// </summary>
            public static readonly string EX_DEPLOY_OPERATION_COPY_DIRECTORY_SOURCE_DOES_NOT_EXIST = "EX_DEPLOY_OPERATION_COPY_DIRECTORY_SOURCE_DOES_NOT_EXIST";
            public static readonly string EX_DEPLOY_OPERATION_COPY_DIRECTORY_COPY = "EX_DEPLOY_OPERATION_COPY_DIRECTORY_COPY";
            public static readonly string EX_DEPLOY_OPERATION_COPY_DIRECTORY_COPY_DOES_NOT_VALIDATE = "EX_DEPLOY_OPERATION_COPY_DIRECTORY_COPY_DOES_NOT_VALIDATE";

            /// <summary>
            /// There is one general XML-writing key, plus one key each for the copy-files XML and
            /// the delete-files XML.
            /// </summary>
            public static readonly string EX_DEPLOY_OPERATION_WRITE_XML = "EX_DEPLOY_OPERATION_WRITE_XML";
            public static readonly string EX_DEPLOY_OPERATION_WRITE_COPYFILESXML = "EX_DEPLOY_OPERATION_WRITE_COPYFILESXML";
            public static readonly string EX_DEPLOY_OPERATION_WRITE_DELETEFILESXML = "EX_DEPLOY_OPERATION_WRITE_DELETEFILESXML";

            /// <summary>
            /// One key covers both decreasing the reference count and marking the package
            /// undeployed, so a report does not say which of the two failed.
            /// </summary>
            public static readonly string EX_DEPLOY_OPERATION_DECREASE_REFCOUNT_MARKUNDEPLOYED = "EX_DEPLOY_OPERATION_DECREASE_REFCOUNT_MARKUNDEPLOYED";

            /// <summary>
            /// Key for a failed service restart during a deploy operation.
            /// </summary>
            public static readonly string EX_DEPLOY_OPERATION_RESTARTSERVICE = "EX_DEPLOY_OPERATION_RESTARTSERVICE";
            /// <summary>
            /// These two keys use an EX_NMEA_ prefix. That is yet another prefix, outside all the
            /// groups named above.
            /// </summary>
            public static readonly string EX_NMEA_SERVICE_FILE_DELETE = "EX_NMEA_SERVICE_FILE_DELETE";
            public static readonly string EX_NMEA_SERVICE_FILE_COPY = "EX_NMEA_SERVICE_FILE_COPY";

            /// <summary>
            /// Each OPERATIONFINISHED key names the operation whose completion notice failed to
            /// send.
            /// </summary>
            public static readonly string EX_DEPLOY_OPERATION_SEND_OPERATIONFINISHED_RESTARTNMEASERVICE = "EX_DEPLOY_OPERATION_SEND_OPERATIONFINISHED_RESTARTNMEASERVICE";
            public static readonly string EX_DEPLOY_OPERATION_SEND_OPERATIONFINISHED_COPYFILES = "EX_DEPLOY_OPERATION_SEND_OPERATIONFINISHED_COPYFILES";
            public static readonly string EX_DEPLOY_OPERATION_SEND_OPERATIONFINISHED_DELETEFILES = "EX_DEPLOY_OPERATION_SEND_OPERATIONFINISHED_DELETEFILES";

            /// <summary>
            /// OPERATIONERROR keys cover failing to send an error notice. They are separate from
            /// the OPERATIONFINISHED keys for the same operations.
            /// </summary>
            public static readonly string EX_DEPLOY_OPERATION_SEND_OPERATIONERROR_COPYFILES = "EX_DEPLOY_OPERATION_SEND_OPERATIONERROR_COPYFILES";
            public static readonly string EX_DEPLOY_OPERATION_SEND_OPERATIONERROR_DELETEFILES = "EX_DEPLOY_OPERATION_SEND_OPERATIONERROR_DELETEFILES";

            //CmdPackage Operations helpers
            public static readonly string EX_DEPLOY_OPERATION_SOURCE_FILE_DOES_NOT_EXIST = "EX_DEPLOY_OPERATION_SOURCE_FILE_DOES_NOT_EXIST";
            /// <summary>
            /// Paired with SOURCE_FILE_DOES_NOT_EXIST, so a report shows which end of a file
            /// operation was missing.
            /// </summary>
            public static readonly string EX_DEPLOY_OPERATION_DESTINATION_FILE_DOES_NOT_EXIST = "EX_DEPLOY_OPERATION_DESTINATION_FILE_DOES_NOT_EXIST";
            /// <summary>
            /// Key for a failure while removing files from a package's temporary bin directory.
            /// </summary>
            public static readonly string EX_DEPLOY_OPERATION_REMOVING_FILES_IN_DEPLOYPACKAGE_TEMPBIN_DIRECTORY = "EX_DEPLOY_OPERATION_REMOVING_FILES_IN_DEPLOYPACKAGE_TEMPBIN_DIRECTORY";

            /// <summary>
            /// COPY, DELETE and BACKUP at file level are separate from the directory-level
            /// COPY_DIRECTORY keys above.
            /// </summary>
            public static readonly string EX_DEPLOY_OPERATION_FILE_COPY = "EX_DEPLOY_OPERATION_FILE_COPY";
            public static readonly string EX_DEPLOY_OPERATION_FILE_DELETE = "EX_DEPLOY_OPERATION_FILE_DELETE";
            public static readonly string EX_DEPLOY_OPERATION_FILE_BACKUP = "EX_DEPLOY_OPERATION_FILE_BACKUP";

            ////////// DB BASED DEPLOY OPERATIONS ////////////
            //Scan
            public static readonly string EX_DEPLOY_OPERATION_SCAN_LANGUAGE_FILES = "EX_DEPLOY_OPERATION_SCAN_LANGUAGE_FILES";

            /// <summary>
            /// The install status, install notes and description setters each have their own key.
            /// </summary>
            public static readonly string EX_DEPLOY_OPERATION_SET_INSTALLSTATUS = "EX_DEPLOY_OPERATION_SET_INSTALLSTATUS";
            public static readonly string EX_DEPLOY_OPERATION_SET_INSTALLNOTES = "EX_DEPLOY_OPERATION_SET_INSTALLNOTES";
            public static readonly string EX_DEPLOY_OPERATION_SET_DESCRIPTION = "EX_DEPLOY_OPERATION_SET_DESCRIPTION";

            /// <summary>
            /// Scanning script plugins and scanning page plugins report under different keys.
            /// </summary>
            public static readonly string EX_DEPLOY_OPERATION_SCAN_SCRIPTPLUGINS = "EX_DEPLOY_OPERATION_SCAN_SCRIPTPLUGINS";
            public static readonly string EX_DEPLOY_OPERATION_SCAN_PAGEPLUGINS = "EX_DEPLOY_OPERATION_SCAN_PAGEPLUGINS";

            //Install
            public static readonly string EX_DEPLOY_OPERATION_INSTALL_DBPACKAGES = "EX_DEPLOY_OPERATION_INSTALL_DBPACKAGES";

            //Delete Packages
            public static readonly string EX_DEPLOY_OPERATION_DELETE_DB_DEPLOYPACKAGEFILES = "EX_DEPLOY_OPERATION_DELETE_DB_DEPLOYPACKAGEFILES";

            //Download and Unzip
            public static readonly string EX_DEPLOY_OPERATION_DOWNLOAD_UNZIP_DEPLOYPACKAGE_VALIDATION = "EX_DEPLOY_OPERATION_DOWNLOAD_UNZIP_DEPLOYPACKAGE_VALIDATION";
            /// <summary>
            /// From here to the end of this block, each value contains _SCAN_ after DOWNLOAD_UNZIP,
            /// which its field name does not. Code matching keys must compare against the field's
            /// value rather than text rebuilt from the field name.
            /// </summary>
            public static readonly string EX_DEPLOY_OPERATION_DOWNLOAD_UNZIP_DEPLOYPACKAGE_WEBREQUEST_TIMEOUT = "EX_DEPLOY_OPERATION_DOWNLOAD_UNZIP_SCAN_DEPLOYPACKAGE_WEBREQUEST_TIMEOUT";
            /// <summary>
            /// This value differs from CMD_EX_WELMERELDEPLOYEXCEPTION_UNZIP, as the note on that
            /// field requires.
            /// </summary>
            public static readonly string EX_DEPLOY_OPERATION_DOWNLOAD_UNZIP_UNZIP = "EX_DEPLOY_OPERATION_DOWNLOAD_UNZIP_SCAN_UNZIP";
            public static readonly string EX_DEPLOY_OPERATION_DOWNLOAD_UNZIP_URINOTZIPFILE = "EX_DEPLOY_OPERATION_DOWNLOAD_UNZIP_SCAN_URINOTZIPFILE";
            public static readonly string EX_DEPLOY_OPERATION_DOWNLOAD_UNZIP_DOWNLOADMANAGERBUSY = "EX_DEPLOY_OPERATION_DOWNLOAD_UNZIP_SCAN_DOWNLOADMANAGERBUSY";
            /// <summary>
            /// Counterpart of CMD_EX_WELMERELDEPLOYEXCEPTION_HTTPWEBREQUEST. The two are different
            /// strings, so each is translated and matched separately.
            /// </summary>
            public static readonly string EX_DEPLOY_OPERATION_DOWNLOAD_UNZIP_HTTPWEBREQUEST = "EX_DEPLOY_OPERATION_DOWNLOAD_UNZIP_SCAN_HTTPWEBREQUEST";
            public static readonly string EX_DEPLOY_OPERATION_DOWNLOAD_UNZIP_HTTPWEBRESPONSE = "EX_DEPLOY_OPERATION_DOWNLOAD_UNZIP_SCAN_HTTPWEBRESPONSE";
            public static readonly string EX_DEPLOY_OPERATION_DOWNLOAD_UNZIP_WRITEWEBRESPONSE = "EX_DEPLOY_OPERATION_DOWNLOAD_UNZIP_SCAN_WRITEWEBRESPONSE";
            public static readonly string EX_DEPLOY_OPERATION_DOWNLOAD_UNZIP_RAISE_DOWNLOADUNZIP_COMPLETED_EVENT = "EX_DEPLOY_OPERATION_DOWNLOAD_UNZIP_SCAN_RAISE_DOWNLOADUNZIP_COMPLETED_EVENT";
            /// <summary>
            /// Last of the download-and-unzip keys whose value carries the extra _SCAN_ segment.
            /// </summary>
            public static readonly string EX_DEPLOY_OPERATION_DOWNLOAD_UNZIP_SEND_ASYNC_REQUEST = "EX_DEPLOY_OPERATION_DOWNLOAD_UNZIP_SCAN_SEND_ASYNC_REQUEST";

            /// <summary>
            /// After this key, values again spell out their field names exactly.
            /// </summary>
            public static readonly string EX_DEPLOY_OPERATION_SCAN_DEPLOYPACKAGE_DIRECTORY_SCAN_DEPLOYPACKAGE = "EX_DEPLOY_OPERATION_SCAN_DEPLOYPACKAGE_DIRECTORY_SCAN_DEPLOYPACKAGE";

            //Set Repository URLs and Server version
            public static readonly string EX_DEPLOY_OPERATION_SET_REPOSITORYURL_DEPLOYPACKAGE_NOT_FOUND = "EX_DEPLOY_OPERATION_SET_REPOSITORYURL_DEPLOYPACKAGE_NOT_FOUND";
            /// <summary>
            /// Together with DEPLOYPACKAGE_NOT_FOUND and the config-file key beside it, this splits
            /// setting a repository URL into separate failure points.
            /// </summary>
            public static readonly string EX_DEPLOY_OPERATION_SET_REPOSITORYURL_SET_REPOSITORYURL = "EX_DEPLOY_OPERATION_SET_REPOSITORYURL_SET_REPOSITORYURL";
            public static readonly string EX_DEPLOY_OPERATION_SCAN_SET_REPOSITORYURL_DEPLOYPACKAGE_CONFIG_FILE_DOES_NOT_EXIST = "EX_DEPLOY_OPERATION_SCAN_SET_REPOSITORYURL_DEPLOYPACKAGE_CONFIG_FILE_DOES_NOT_EXIST";

            /// <summary>
            /// The package-version and server-version setters have separate keys here, unlike the
            /// single combined CMD_ key.
            /// </summary>
            public static readonly string EX_DEPLOY_OPERATION_SET_DEPLOYPACKAGE_PACKAGEVERSION_SET_PACKAGE_VERSION = "EX_DEPLOY_OPERATION_SET_DEPLOYPACKAGE_PACKAGEVERSION_SET_PACKAGE_VERSION";
            public static readonly string EX_DEPLOY_OPERATION_SET_DEPLOYPACKAGE_SERVERVERSION_SET_SERVER_VERSION = "EX_DEPLOY_OPERATION_SET_DEPLOYPACKAGE_SERVERVERSION_SET_SERVER_VERSION";

            public static readonly string EX_DEPLOY_OPERATION_DOWNLOAD_UNZIP_SCAN_DEPLOYPACKAGE_NOT_FOUND = "EX_DEPLOY_OPERATION_DOWNLOAD_UNZIP_SCAN_DEPLOYPACKAGE_NOT_FOUND";
            public static readonly string EX_DEPLOY_OPERATION_SET_SERVER_VERSION = "EX_DEPLOY_OPERATION_SET_SERVER_VERSION";
            /// <summary>
            /// Distinct from EX_DEPLOY_OPERATION_DOWNLOAD_UNZIP_SCAN_DEPLOYPACKAGE_NOT_FOUND and
            /// from the CMD_ DEPLOYPACKAGE_NOT_FOUND key, although all three describe a missing
            /// package.
            /// </summary>
            public static readonly string EX_DEPLOY_OPERATION_DEPLOY_PACKAGE_NOT_FOUND = "EX_DEPLOY_OPERATION_DEPLOY_PACKAGE_NOT_FOUND";
            public static readonly string EX_DEPLOY_OPERATION_SCAN_SET_REPOSITORY_URL = "EX_DEPLOY_OPERATION_SCAN_SET_REPOSITORY_URL";
            public static readonly string EX_DEPLOY_OPERATION_SET_DEPLOY_PACKAGE_FILE_COPIED_FLAG = "EX_DEPLOY_OPERATION_SET_DEPLOY_PACKAGE_FILE_COPIED_FLAG";

            /// <summary>
            /// Key for a refused delete of core files. It is separate from the general FILE_DELETE
            /// key.
            /// </summary>
            public static readonly string EX_DEPLOY_OPERATION_FILE_DELETE_OF_CORE_FILES_NOT_PERMITTED = "EX_DEPLOY_OPERATION_FILE_DELETE_OF_CORE_FILES_NOT_PERMITTED";
            /// <summary>
            /// Install, uninstall and config-file dependency validation each report under their own
            /// key.
            /// </summary>
            public static readonly string EX_DEPLOY_OPERATION_VALIDATE_INSTALL_DEPENDENCIES = "EX_DEPLOY_OPERATION_VALIDATE_INSTALL_DEPENDENCIES";
            public static readonly string EX_DEPLOY_OPERATION_VALIDATE_UNINSTALL_DEPENDENCIES = "EX_DEPLOY_OPERATION_VALIDATE_UNINSTALL_DEPENDENCIES";
            public static readonly string EX_DEPLOY_OPERATION_VALIDATE_CONFIG_FILE_DEPENDENCIES = "EX_DEPLOY_OPERATION_VALIDATE_CONFIG_FILE_DEPENDENCIES";
            public static readonly string EX_DEPLOY_OPERATION_UPDATE_DESTINATION_FILE_ROOT_DIRECTORY = "EX_DEPLOY_OPERATION_UPDATE_DESTINATION_FILE_ROOT_DIRECTORY";

            /// <summary>
            /// Key for a null source file path. It sits apart from SOURCE_FILE_DOES_NOT_EXIST,
            /// which is for a path that is given but missing.
            /// </summary>
            public static readonly string EX_DEPLOY_OPERATION_SOURCE_FILE_PATH_NULL = "EX_DEPLOY_OPERATION_SOURCE_FILE_PATH_NULL";

            /// <summary>
            /// VALIDATE_SUPPORT_ERROR and VALIDATE_SUPPORT_NOSUPPORT separate a failed support
            /// check from a check that found no support.
            /// </summary>
            public static readonly string EX_DEPLOY_OPERATION_VALIDATE_SUPPORT_ERROR = "EX_DEPLOY_OPERATION_VALIDATE_SUPPORT_ERROR";
            public static readonly string EX_DEPLOY_OPERATION_VALIDATE_SUPPORT_NOSUPPORT = "EX_DEPLOY_OPERATION_VALIDATE_SUPPORT_NOSUPPORT";

            /// <summary>
            /// Last predefined key. A new key can be added anywhere in this class, since lookups go
            /// by value, not by position.
            /// </summary>
            public static readonly string EX_DEPLOY_OPERATION_SCAN_MOBILEAPPREPOSITORY = "EX_DEPLOY_OPERATION_SCAN_MOBILEAPPREPOSITORY";
        }

        /// <summary>
        /// Logs each exception in the chain at error level, outermost first, by following
        /// InnerException until it is null. For an exception A wrapping B, two entries are written,
        /// A's then B's. A null argument writes nothing.
        /// </summary>
        public static void LogInnerExceptions(Exception ex)
        {
            // The loop ends at the first link whose InnerException is null.
            while (ex != null)
            {
                // The log message is the exception's full type name, such as
                // System.IO.IOException. The exception object itself goes along for NLog to
                // render.
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                // Reassigning the parameter only moves the local cursor. The caller's reference is
                // not changed.
                ex = ex.InnerException;
            }
        }

        /// <summary>
        /// Message always goes to Exception.Message unchanged. No translated text is stored here.
        /// </summary>
        public WelmeRelDeployException(string strMessage) : base(strMessage) {
            // The key is built from the runtime type, so a subclass gets its own key without any
            // extra code. For this class it is "EX_WELMERELDEPLOYEXCEPTION". A subclass named
            // FooException would get "EX_FOOEXCEPTION". Renaming a class therefore changes its
            // key, and with it the reports and translations that use that key.
            m_strLangKey = "EX_" + this.GetType().Name.ToUpper();
        }

        /// <summary>
        /// With bSetLangKey true, this derives the same type-based key as the single-string
        /// constructor. With false, the key stays null and LanguageKey returns null.
        /// </summary>
        public WelmeRelDeployException(string strMessage, bool bSetLangKey) : base(strMessage)
        {
            if (bSetLangKey)
            { m_strLangKey = "EX_" + this.GetType().Name.ToUpper(); }
        }

        /// <summary>
        /// Sets no key, so LanguageKey returns null. The wrapped exception becomes InnerException,
        /// the link that LogInnerExceptions walks.
        /// </summary>
        public WelmeRelDeployException(string strMessage, Exception exInner)
            : base(strMessage, exInner)
        {
        }

        /// <summary>
        /// Stores the caller's key as given, usually a PredefinedLangKeys value. There is no check,
        /// so null or a string outside the catalogue is kept too.
        /// </summary>
        public WelmeRelDeployException(string strMessage, string strLanguageKey) : base(strMessage) { m_strLangKey = strLanguageKey; }
        /// <summary>
        /// The only constructor that stores translated text. The key and the translated text are
        /// kept as given, with no check.
        /// </summary>
        public WelmeRelDeployException(string strMessage, string strLanguageKey, string strTranslatedMessage)
            : base(strMessage)
        {
            m_strLangKey = strLanguageKey;
            m_strTranslatedMessage = strTranslatedMessage;
        }


        /// <summary>
        /// Read-only: the key is fixed by whichever constructor ran. It returns null after the
        /// inner-exception constructor, and after the bool constructor when bSetLangKey was false.
        /// </summary>
        public string LanguageKey
        {
            get { return m_strLangKey; }
        }
    }
}

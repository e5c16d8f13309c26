/*
 * Loads deploy packages from the database and assembles each one into a DeployPackageBag that
 * holds its files and dependencies. Each query method first writes a SQL string into m_strSQL,
 * which GetSqlCommand returns to the base reader, and then calls m_Execute, so the statement must
 * be set before executing. Every query handed to m_Execute orders by package id, which lets
 * m_Execute fold the consecutive joined rows of one package into a single bag. List methods return
 * the bags as they are, single-package lookups return the first bag or null, and the
 * dependent-package lookup filters its bags again in memory by comparing versions.
 * GetDeployPackageStatus skips the bag builder, reads install_status from the first matching row,
 * and returns InstallStatus.Uninstalled when no row matches.
 */
using System;using System.Collections;using System.Collections.Generic;using System.Data;using System.Text;using Privitix.DAO;namespace WelmeRel.Deploy.DAO{public class DeployPackageReaderDAO:Privitix.DAO.DAOReaderBase{public List<DeployPackageBag> GetNotDeletedDeployPackages(){m_strSQL="SELECT dp.*, dpd.only_if_exists,dpd.deploy_package_dependency_id, dpd.owner_deploy_package_id as dep_owner_deploy_package_id, dpd.name as dep_name, dpd.namespace as dep_namespace, dpd.min_package_version as dep_min_package_version, dpd.max_package_version as dep_max_package_version,dpf.*, dpfd.* "
				+"FROM deploy_package dp   "
				+"LEFT JOIN deploy_package_file dpf ON dp.deploy_package_id = dpf.deploy_package_id   "
				+"LEFT JOIN deploy_package_file_deploy_package_file_destination reldpf ON reldpf.deploy_package_file_id = dpf.deploy_package_file_id   "
				+"LEFT JOIN deploy_package_file_destination dpfd ON reldpf.deploy_package_file_destination_id = dpfd.deploy_package_file_destination_id   "
				+"LEFT JOIN deploy_package_dependency dpd ON dpd.owner_deploy_package_id = dp.deploy_package_id   "
				+"WHERE dp.deleted = 0  "
				+"ORDER BY dp.deploy_package_id, dp.created";return m_Execute();}public List<DeployPackageBag> GetInstalledDeployPackages(){m_strSQL="SELECT dp.*, dpd.only_if_exists,dpd.deploy_package_dependency_id, dpd.owner_deploy_package_id as dep_owner_deploy_package_id, dpd.name as dep_name, dpd.namespace as dep_namespace, dpd.min_package_version as dep_min_package_version, dpd.max_package_version as dep_max_package_version,dpf.*, dpfd.* "
				+"FROM deploy_package dp   "
				+"LEFT JOIN deploy_package_file dpf ON dp.deploy_package_id = dpf.deploy_package_id   "
				+"LEFT JOIN deploy_package_file_deploy_package_file_destination reldpf ON reldpf.deploy_package_file_id = dpf.deploy_package_file_id   "
				+"LEFT JOIN deploy_package_file_destination dpfd ON reldpf.deploy_package_file_destination_id = dpfd.deploy_package_file_destination_id   "
				+"LEFT JOIN deploy_package_dependency dpd ON dpd.owner_deploy_package_id = dp.deploy_package_id   "
				+"WHERE dp.deleted = 0 AND dp.install_status=1  "
				+"ORDER BY dp.deploy_package_id, dp.created";return m_Execute();}public List<DeployPackageBag> GetInstallableDeployPackages(){m_strSQL="SELECT dp.*, dpd.only_if_exists,dpd.deploy_package_dependency_id, dpd.owner_deploy_package_id as dep_owner_deploy_package_id, dpd.name as dep_name, dpd.namespace as dep_namespace, dpd.min_package_version as dep_min_package_version, dpd.max_package_version as dep_max_package_version,dpf.*, dpfd.* "
				+"FROM deploy_package dp   "
				+"LEFT JOIN deploy_package_file dpf ON dp.deploy_package_id = dpf.deploy_package_id   "
				+"LEFT JOIN deploy_package_file_deploy_package_file_destination reldpf ON reldpf.deploy_package_file_id = dpf.deploy_package_file_id   "
				+"LEFT JOIN deploy_package_file_destination dpfd ON reldpf.deploy_package_file_destination_id = dpfd.deploy_package_file_destination_id   "
				+"LEFT JOIN deploy_package_dependency dpd ON dpd.owner_deploy_package_id = dp.deploy_package_id   "
				+"WHERE dp.deleted = 0 AND (dp.install_status=0 OR dp.install_status=3)  "
				+"ORDER BY dp.deploy_package_id, dp.created";return m_Execute();}public List<DeployPackageBag> GetDeployPackages(){m_strSQL="SELECT dp.*, dpd.only_if_exists,dpd.deploy_package_dependency_id, dpd.owner_deploy_package_id as dep_owner_deploy_package_id, dpd.name as dep_name, dpd.namespace as dep_namespace, dpd.min_package_version as dep_min_package_version, dpd.max_package_version as dep_max_package_version,dpf.*, dpfd.* "
				+"FROM deploy_package dp   "
				+"LEFT JOIN deploy_package_file dpf ON dp.deploy_package_id = dpf.deploy_package_id   "
				+"LEFT JOIN deploy_package_file_deploy_package_file_destination reldpf ON reldpf.deploy_package_file_id = dpf.deploy_package_file_id   "
				+"LEFT JOIN deploy_package_file_destination dpfd ON reldpf.deploy_package_file_destination_id = dpfd.deploy_package_file_destination_id   "
				+"LEFT JOIN deploy_package_dependency dpd ON dpd.owner_deploy_package_id = dp.deploy_package_id   "
				+"ORDER BY dp.deploy_package_id, dp.created";return m_Execute();}public DeployPackageBag GetNotDeletedDeployPackage(int iDeployPackageID){DeployPackageBag msr_Result=null;m_strSQL="SELECT dp.*, dpd.only_if_exists,dpd.deploy_package_dependency_id, dpd.owner_deploy_package_id as dep_owner_deploy_package_id, dpd.name as dep_name, dpd.namespace as dep_namespace, dpd.min_package_version as dep_min_package_version, dpd.max_package_version as dep_max_package_version,dpf.*, dpfd.* "
					+"FROM deploy_package dp   "
					+"LEFT JOIN deploy_package_file dpf ON dp.deploy_package_id = dpf.deploy_package_id   "
					+"LEFT JOIN deploy_package_file_deploy_package_file_destination reldpf ON reldpf.deploy_package_file_id = dpf.deploy_package_file_id   "
					+"LEFT JOIN deploy_package_file_destination dpfd ON reldpf.deploy_package_file_destination_id = dpfd.deploy_package_file_destination_id   "
					+"LEFT JOIN deploy_package_dependency dpd ON dpd.owner_deploy_package_id = dp.deploy_package_id   "
					+"WHERE dp.deleted = 0 AND dp.deploy_package_id = "+iDeployPackageID+" "
					+"ORDER BY dp.deploy_package_id, dp.created";List<DeployPackageBag> msr_List=m_Execute();if(msr_List.Count>0){msr_Result=msr_List[0];}return(msr_Result);}public DeployPackageBag
GetNotDeletedDeployPackage(string strDeployPackageName,string
strDeployPackageNamespace){DeployPackageBag msr_Result=null;m_strSQL=@"SELECT dp.*, dpd.only_if_exists,dpd.deploy_package_dependency_id, dpd.owner_deploy_package_id as dep_owner_deploy_package_id, dpd.name as dep_name, dpd.namespace as dep_namespace, dpd.min_package_version as dep_min_package_version, dpd.max_package_version as dep_max_package_version,dpf.*, dpfd.* 
FROM deploy_package dp   
LEFT JOIN deploy_package_file dpf ON dp.deploy_package_id = dpf.deploy_package_id   
LEFT JOIN deploy_package_file_deploy_package_file_destination reldpf ON reldpf.deploy_package_file_id = dpf.deploy_package_file_id   
LEFT JOIN deploy_package_file_destination dpfd ON reldpf.deploy_package_file_destination_id = dpfd.deploy_package_file_destination_id   
LEFT JOIN deploy_package_dependency dpd ON dpd.owner_deploy_package_id = dp.deploy_package_id   
WHERE dp.deleted = 0 AND dp.name = '"+DAOBase.EscapeString(strDeployPackageName)+"' AND dp.namespace = '"+
DAOBase.EscapeString(strDeployPackageNamespace)+@"'  
ORDER BY dp.deploy_package_id, dp.created";List<DeployPackageBag> msr_List=m_Execute();if(msr_List.Count>0){
// GetNotDeletedDeployPackage returns null when no row matches. The id overload that starts here
// drops the deleted filter, so it also finds packages whose deleted flag is set. Because its
// filter is a single package id, the first bag is the whole result.
msr_Result=msr_List[0];}return(msr_Result);}public DeployPackageBag GetDeployPackage(int iDeployPackageID){m_strSQL=
@"SELECT dp.*, dpd.only_if_exists,dpd.deploy_package_dependency_id, dpd.owner_deploy_package_id as dep_owner_deploy_package_id, dpd.name as dep_name, dpd.namespace as dep_namespace, dpd.min_package_version as dep_min_package_version, dpd.max_package_version as dep_max_package_version,dpf.*, dpfd.* 
FROM deploy_package dp   
LEFT JOIN deploy_package_file dpf ON dp.deploy_package_id = dpf.deploy_package_id   
LEFT JOIN deploy_package_file_deploy_package_file_destination reldpf ON reldpf.deploy_package_file_id = dpf.deploy_package_file_id   
LEFT JOIN deploy_package_file_destination dpfd ON reldpf.deploy_package_file_destination_id = dpfd.deploy_package_file_destination_id   
LEFT JOIN deploy_package_dependency dpd ON dpd.owner_deploy_package_id = dp.deploy_package_id   
WHERE dp.deploy_package_id = "+iDeployPackageID+@" 
ORDER BY dp.deploy_package_id, dp.created";DeployPackageBag msr_Result=null;List<DeployPackageBag> msr_List=m_Execute();if(msr_List.Count>0){msr_Result=msr_List[0];}return(msr_Result);}public DeployPackageBag GetDeployPackage(string strDeployPackageName,string strDeployPackageNamespace){
// Name and namespace go through DAOBase.EscapeString before they are placed inside quotes. Without
// the deleted filter, several packages with the same name and namespace may match, for example a
// deleted copy and a live copy. The ORDER BY puts the lowest deploy_package_id first, and only
// that first bag is returned.
DeployPackageBag msr_Result=null;m_strSQL=@"SELECT dp.*, dpd.only_if_exists,dpd.deploy_package_dependency_id, dpd.owner_deploy_package_id as dep_owner_deploy_package_id, dpd.name as dep_name, dpd.namespace as dep_namespace, dpd.min_package_version as dep_min_package_version, dpd.max_package_version as dep_max_package_version,dpf.*, dpfd.* 
FROM deploy_package dp   
LEFT JOIN deploy_package_file dpf ON dp.deploy_package_id = dpf.deploy_package_id   
LEFT JOIN deploy_package_file_deploy_package_file_destination reldpf ON reldpf.deploy_package_file_id = dpf.deploy_package_file_id   
LEFT JOIN deploy_package_file_destination dpfd ON reldpf.deploy_package_file_destination_id = dpfd.deploy_package_file_destination_id   
LEFT JOIN deploy_package_dependency dpd ON dpd.owner_deploy_package_id = dp.deploy_package_id   
WHERE dp.name = '"+DAOBase.EscapeString(strDeployPackageName)+"' AND dp.namespace = '"+DAOBase.EscapeString(strDeployPackageNamespace)+@"'  
ORDER BY dp.deploy_package_id, dp.created";List<DeployPackageBag> msr_List=m_Execute();if(msr_List.Count>0){msr_Result=msr_List[0];}return(msr_Result);}
/// <summary>
/// Returns the not-deleted packages that declare a dependency on the given name and namespace,
/// keeping only those with a dependency minimum at or below strMinPackageVersion. It returns null,
/// not an empty list, when none qualify.
/// </summary>
public List<DeployPackageBag>GetNotDeletedDependentDeployPackages(string strDeployPackageName,string strDeployPackageNamespace,string strMinPackageVersion){
// Because the WHERE tests dpd columns, rows for other dependencies are filtered out. Each bag's
// DeployPackageDependencies therefore holds only its dependencies on the requested package, and a
// package with no such dependency yields no rows at all.
List<DeployPackageBag>msr_Result=null;m_strSQL=@"SELECT dp.*, dpd.only_if_exists,dpd.deploy_package_dependency_id, dpd.owner_deploy_package_id as dep_owner_deploy_package_id, dpd.name as dep_name, dpd.namespace as dep_namespace, dpd.min_package_version as dep_min_package_version, dpd.max_package_version as dep_max_package_version,dpf.*, dpfd.* 
FROM deploy_package dp   
LEFT JOIN deploy_package_file dpf ON dp.deploy_package_id = dpf.deploy_package_id   
LEFT JOIN deploy_package_file_deploy_package_file_destination reldpf ON reldpf.deploy_package_file_id = dpf.deploy_package_file_id   
LEFT JOIN deploy_package_file_destination dpfd ON reldpf.deploy_package_file_destination_id = dpfd.deploy_package_file_destination_id   
LEFT JOIN deploy_package_dependency dpd ON dpd.owner_deploy_package_id = dp.deploy_package_id   
WHERE dp.deleted = 0 AND dpd.name = '"+DAOBase.EscapeString(strDeployPackageName)+"' AND dpd.namespace = '"+DAOBase.EscapeString(strDeployPackageNamespace)+@"'  
ORDER BY dp.deploy_package_id, dp.created";List<DeployPackageBag> msr_List=m_Execute();
Version msr_MinPackageVersion=new Version(strMinPackageVersion);foreach(DeployPackageBag msr_DeployPackageBag in
msr_List){foreach(DeployPackageDependency msr_DeployPackageDependency in
msr_DeployPackageBag.DeployPackageDependencies){if(msr_MinPackageVersion>=new
Version(msr_DeployPackageDependency.MinPackageVersion)){if(msr_Result==null){msr_Result=new
List<DeployPackageBag>();}msr_Result.Add(msr_DeployPackageBag);break;}}}return(msr_Result);}public
List<DeployPackageBag>GetDeployPackagesHavingNonUniqueDestinationFileRows(){m_strSQL=@"SELECT dp.*, dpd.only_if_exists,dpd.deploy_package_dependency_id, dpd.owner_deploy_package_id as dep_owner_deploy_package_id, dpd.name as dep_name, dpd.namespace as dep_namespace, dpd.min_package_version as dep_min_package_version, dpd.max_package_version as dep_max_package_version,dpf.*, dpfd.* 
FROM(SELECT
destination_root_directory_path, destination_root_relative_file_path FROM deploy_package_file_destination GROUP BY destination_root_directory_path, destination_root_relative_file_path HAVING COUNT(*)>1) AS destfiles JOIN deploy_package_file_destination dpfd ON destfiles.destination_root_directory_path=dpfd.destination_root_directory_path AND destfiles.destination_root_relative_file_path=dpfd.destination_root_relative_file_path JOIN deploy_package_file_deploy_package_file_destination dpfdpfd
ON dpfd.deploy_package_file_destination_id = dpfdpfd.deploy_package_file_destination_id JOIN deploy_package_file dpf ON dpf.deploy_package_file_id=dpfdpfd.deploy_package_file_id JOIN deploy_package dp ON dpf.deploy_package_id=dp.deploy_package_id LEFT JOIN deploy_package_dependency dpd ON dpd.owner_deploy_package_id = dp.deploy_package_id 
ORDER BY dp.deploy_package_id, dp.created";
// Inner joins limit each returned package to its files whose destination directory and relative
// path pair is shared by more than one destination row. The ORDER BY keeps each package's rows
// adjacent, because m_Execute starts a new bag whenever the package id changes.
List<DeployPackageBag> msr_Result=m_Execute();return(msr_Result);}public InstallStatus
GetDeployPackageStatus(string strName,string strNamespace){InstallStatus msr_Result=InstallStatus.Uninstalled;m_strSQL=
"SELECT install_status FROM deploy_package WHERE name = '"+EscapeString(strName)+"' AND namespace = '"+
EscapeString(strNamespace)+"'";foreach(IDataReader r in Execute()){msr_Result=(InstallStatus)
GetInteger(r,"install_status");break;}return msr_Result;}private string m_strSQL=null;private List<DeployPackageBag> m_Execute()
{List<DeployPackageBag> msr_BagList=new List<DeployPackageBag>();List<DeployPackageFileBag>
msr_DeployPackageFileBagList=new List<DeployPackageFileBag>();List<int>
msr_DeployPackageFilesNoList=new List<int>();List<DeployPackageDependency>
msr_DeployPackageDependencyList=new List<DeployPackageDependency>();List<int>
msr_DeployPackageDependencyNoList=new List<int>();int deployPackageID=0;string
name=null;string
nameSpace=null;string category=null;string
description=null;string installNotes=null;string configFilePath=null;string
packageVersion=null;string serverVersion=null;string repositoryUrl=null;
// A deployPackageID of 0 marks that no row has been read yet. The first row fills the package
// fields directly, and a later change of deploy_package_id closes the previous package. The scalar
// package columns repeat on every joined row, so they are read only when a package starts.
InstallStatus installStatus=InstallStatus.Uninstalled;bool deleted=false;foreach(IDataReader r in
Execute()){int currentDeployPackageID=GetInteger("deploy_package_id");if(deployPackageID==0){deployPackageID=
currentDeployPackageID;installNotes=Privitix.DAO.DAOReaderBase.GetString(r,"install_notes_text");if(string.IsNullOrEmpty(installNotes))
{if(!Privitix.DAO.DAOReaderBase.IsDBNull(r,"install_notes")){installNotes=
Privitix.DAO.DAOReaderBase.GetString(r,"install_notes");}}name=Privitix.DAO.DAOReaderBase.GetString(r,"name");
// In the first-package branch, repository_url is read only when it is not NULL; otherwise
// repositoryUrl keeps its initial null.
nameSpace=Privitix.DAO.DAOReaderBase.GetString(r,"namespace");category=
Privitix.DAO.DAOReaderBase.GetString(r,"category");description=Privitix.DAO.DAOReaderBase.GetString(r,"description");configFilePath=
Privitix.DAO.DAOReaderBase.GetString(r,"config_file_path");packageVersion=
Privitix.DAO.DAOReaderBase.GetString(r,"package_version");serverVersion=
Privitix.DAO.DAOReaderBase.GetString(r,"server_version");if(!Privitix.DAO.DAOReaderBase.IsDBNull(r,"repository_url")){repositoryUrl=
Privitix.DAO.DAOReaderBase.GetString(r,"repository_url");}installStatus=
(InstallStatus)Privitix.DAO.DAOReaderBase.GetInteger(r,"install_status");deleted=Privitix.DAO.DAOReaderBase.GetBool(r,"deleted");}
else if(deployPackageID!=currentDeployPackageID){msr_BagList.Add(new
DeployPackageBag(deployPackageID,name,nameSpace,category,description,installNotes,configFilePath,
packageVersion,serverVersion,msr_DeployPackageFileBagList,installStatus,repositoryUrl,null,null,
msr_DeployPackageDependencyList,deleted));name=Privitix.DAO.DAOReaderBase.GetString(r,"name");
// The finished package's bag has just been built from the accumulated values and lists. From here
// the current row's values start the next package, and new lists are created for it further down
// instead of reusing the ones handed to that bag.
nameSpace=Privitix.DAO.DAOReaderBase.GetString(r,"namespace");category=
Privitix.DAO.DAOReaderBase.GetString(r,"category");description=Privitix.DAO.DAOReaderBase.GetString(r,"description");
// install_notes_text takes precedence. install_notes is used only when install_notes_text comes
// back null or empty and install_notes is not NULL. For example, an empty text value and a NULL
// install_notes leave installNotes as whatever was returned for install_notes_text.
installNotes=Privitix.DAO.DAOReaderBase.GetString(r,"install_notes_text");if(string.IsNullOrEmpty(installNotes)){if
(!Privitix.DAO.DAOReaderBase.IsDBNull(r,"install_notes")){installNotes=Privitix.DAO.DAOReaderBase.GetString(r,
"install_notes");}}configFilePath=Privitix.DAO.DAOReaderBase.GetString(r,"config_file_path");packageVersion=
Privitix.DAO.DAOReaderBase.GetString(r,"package_version");serverVersion=
Privitix.DAO.DAOReaderBase.GetString(r,"server_version");installStatus=(InstallStatus)Privitix.DAO.DAOReaderBase.GetInteger(r,"install_status");
// repositoryUrl is reset first because it is assigned only when the column is not NULL; without
// the reset, a package with no url would carry the previous package's value. deployPackageID is
// updated last, after the lists are replaced.
repositoryUrl=null;if(!Privitix.DAO.DAOReaderBase.IsDBNull(r,"repository_url")){repositoryUrl=Privitix.DAO.DAOReaderBase.GetString(r,
"repository_url");}deleted=Privitix.DAO.DAOReaderBase.GetBool(r,"deleted");msr_DeployPackageFileBagList=new
List<DeployPackageFileBag>();msr_DeployPackageFilesNoList=new List<int>();msr_DeployPackageDependencyList=new
List<DeployPackageDependency>();msr_DeployPackageDependencyNoList=new List<int>();deployPackageID=
currentDeployPackageID;}if(!IsDBNull("deploy_package_file_id")){int
deployPackageFileID=GetInteger("deploy_package_file_id");if(deployPackageFileID>0&&!msr_DeployPackageFilesNoList.Contains(deployPackageFileID)){
// The joins yield one row per combination of file, destination and dependency, so a file id recurs
// across rows. The id list admits each file once per package, and the destination columns come
// from the first row seen for that file. For example, 2 files with one destination each and 3
// dependencies give 6 rows but only 2 file bags. File ids of 0 or less are ignored.
string sourceFilePath=GetString("source_file_path");string destinationRootDirectoryPath=
GetString("destination_root_directory_path");string destinationRootRelativeFilePath=
GetString("destination_root_relative_file_path");bool copied=GetBool("copied");bool
existedInitially=GetBool("existed_initially");int
refCount=GetInteger("ref_count");msr_DeployPackageFileBagList.Add(
new DeployPackageFileBag(deployPackageFileID,sourceFilePath,destinationRootDirectoryPath,
destinationRootRelativeFilePath,copied,existedInitially,refCount));
// A NULL deploy_package_dependency_id comes from the LEFT JOIN when a package has no dependencies,
// which leaves its dependency list empty. Dependencies are deduplicated by id in the same way as
// files, since each one recurs on every file row.
msr_DeployPackageFilesNoList.Add(deployPackageFileID);}}if(!IsDBNull(
"deploy_package_dependency_id")){int
deployPackageDependencyID=GetInteger("deploy_package_dependency_id");if(deployPackageDependencyID>0&&!msr_DeployPackageDependencyNoList.Contains(deployPackageDependencyID))
{int ownerDeployPackageID=GetInteger("dep_owner_deploy_package_id");string dependenciesname=GetString("dep_name");
// Version bounds are kept as the stored strings. GetNotDeletedDependentDeployPackages parses the
// minimum with System.Version when it filters.
string dependenciesnamespace=GetString("dep_namespace");string dependenciesminPackageVersion=
GetString("dep_min_package_version");string dependenciesmaxPackageVersion=GetString(
"dep_max_package_version");bool onlyIfExists=
ContainColumn("only_if_exists")?GetBool("only_if_exists"):false;
// only_if_exists falls back to false when the result set has no such column. After the loop, the
// last package is added only if some row was read. An empty result set therefore gives an empty
// list rather than null, which the single-package lookups turn into a null result.
msr_DeployPackageDependencyList.Add(new DeployPackageDependency(
deployPackageDependencyID,ownerDeployPackageID,dependenciesname,dependenciesnamespace,dependenciesminPackageVersion,
dependenciesmaxPackageVersion,onlyIfExists));msr_DeployPackageDependencyNoList.Add(
deployPackageDependencyID);}}}if(deployPackageID!=0){msr_BagList.Add(new
DeployPackageBag(deployPackageID,name,nameSpace,category,description,installNotes,configFilePath,
packageVersion,serverVersion,msr_DeployPackageFileBagList,installStatus,repositoryUrl,null,null,
msr_DeployPackageDependencyList,deleted));}return(msr_BagList);}protected override string
GetSqlCommand(){return(m_strSQL);}}}

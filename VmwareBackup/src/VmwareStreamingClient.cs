/*
 * Builds vSphere (Vim25) request objects: a property-collector query that can walk the whole
 * inventory, and a VirtualMachineConfigSpec that creates a VM with its disks, controllers and
 * peripherals. buildFullTraversal and BuildPropertySpecArray feed GetContentsRecursively, which
 * combines them into one PropertyFilterSpec rooted at a folder. GetMoRefProp reads a single
 * reference-valued property, and getConfigTargetForHost and getDefaultDevices use it to reach a
 * compute resource's environment browser. createVmConfigSpec_splitBackup calls those two host
 * queries first, then picks a network and a datastore, and uses getVolumeName and
 * createVirtualDisk_splitBackup to build its device list. All methods except getVolumeName catch
 * their own exceptions, log them through writetrace and return a default or partly built result
 * instead of throwing.
 */
using System;
using System.Web;
using System.Collections;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Management;
using System.Linq;

namespace VmwareBackup
{
    public partial class VmwareStreamingClient
    {
        /// <summary>
        /// Returns nine TraversalSpecs that let the property collector walk from a folder down
        /// through datacenters, compute resources, hosts and resource pools to VMs. Each bare
        /// SelectionSpec inside a selectSet carries only a name and refers to the TraversalSpec of
        /// that name in the returned array, so the strings must match exactly; for example
        /// visitFolders lists "dctonw", the name given to dcToNw. On any exception the method logs
        /// and returns eight unnamed SelectionSpecs instead.
        /// </summary>
        public Vim25Api.SelectionSpec[] buildFullTraversal()
        {
            try
            {
                writetrace("Entered buildFullTraversal");

                /// rpToVm
                Vim25Api.TraversalSpec rpToVm = null;
                rpToVm = new Vim25Api.TraversalSpec();
                // The name is how other specs refer to this one. The type and path tell the
                // collector to follow the vm property of a ResourcePool. With no selectSet, the
                // walk stops at those VMs. skipSpecified must be true for the generated serializer
                // to emit skip=false at all.
                rpToVm.name = "rpToVm";
                rpToVm.type = "ResourcePool";
                rpToVm.path = "vm";
                rpToVm.skip = false;
                rpToVm.skipSpecified = true;

                /// rpToRp 
                Vim25Api.TraversalSpec rpToRp = null;
                rpToRp = new Vim25Api.TraversalSpec();
                rpToRp.name = "rpToRp";
                rpToRp.type = "ResourcePool";
                rpToRp.path = "resourcePool";
                rpToRp.skip = false;
                rpToRp.skipSpecified = true;
                // rpToRp lists itself, so nested pools of any depth are walked. At each level
                // rpToVm also picks up the VMs of that pool.
                rpToRp.selectSet = new Vim25Api.SelectionSpec[2]
                {
                         new Vim25Api.SelectionSpec(),
                         new Vim25Api.SelectionSpec()
                };
                rpToRp.selectSet[0].name = "rpToRp";
                rpToRp.selectSet[1].name = "rpToVm";

                /// crToRp
                Vim25Api.TraversalSpec crToRp = null;
                crToRp = new Vim25Api.TraversalSpec();
                crToRp.name = "crToRp";
                crToRp.type = "ComputeResource";
                crToRp.path = "resourcePool";
                crToRp.skip = false;
                crToRp.skipSpecified = true;
                // From a ComputeResource this enters its root resource pool and hands off to the
                // same two pool specs, which is the only route to rpToRp because visitFolders does
                // not list it.
                crToRp.selectSet = new Vim25Api.SelectionSpec[2]
                {
                         new Vim25Api.SelectionSpec(),
                         new Vim25Api.SelectionSpec()
                };
                crToRp.selectSet[0].name = "rpToRp";
                crToRp.selectSet[1].name = "rpToVm";

                /// crToH
                Vim25Api.TraversalSpec crToH = null;
                // Hosts reached through crToH are not walked any further, because this spec has no
                // selectSet.
                crToH = new Vim25Api.TraversalSpec();
                crToH.name = "crToH";
                crToH.type = "ComputeResource";
                crToH.path = "host";
                crToH.skip = false;
                crToH.skipSpecified = true;

                /// dcToHf
                Vim25Api.TraversalSpec dcToHf = null;
                dcToHf=new Vim25Api.TraversalSpec();
                dcToHf.name = "dcToHf";
                dcToHf.type = "Datacenter";
                dcToHf.path = "hostFolder";
                dcToHf.skip = false;
                // dcToHf and dcToVmf send a datacenter's host and VM folders back through
                // visitFolders, which makes the walk recursive across folder levels.
                dcToHf.selectSet = new Vim25Api.SelectionSpec[1];
                dcToHf.selectSet[0] = new Vim25Api.SelectionSpec();
                dcToHf.selectSet[0].name = "visitFolders";

                /// dcToVmf
                Vim25Api.TraversalSpec dcToVmf=null;
                dcToVmf = new Vim25Api.TraversalSpec();
                dcToVmf.name = "dcToVmf";
                dcToVmf.type = "Datacenter";
                dcToVmf.path = "vmFolder";
                dcToVmf.skip = false;
                dcToVmf.skipSpecified = true;
                dcToVmf.selectSet = new Vim25Api.SelectionSpec[1];
                dcToVmf.selectSet[0] = new Vim25Api.SelectionSpec();
                dcToVmf.selectSet[0].name = "visitFolders";

                /// HToVm 
                Vim25Api.TraversalSpec HToVm = null;
                // HToVm follows a host's vm list and names visitFolders as its follow-on
                // selection.
                HToVm=new Vim25Api.TraversalSpec();
                HToVm.name = "HToVm";
                HToVm.type = "HostSystem";
                HToVm.path = "vm";
                HToVm.skip = false;
                HToVm.skipSpecified = true;
                HToVm.selectSet = new Vim25Api.SelectionSpec[1];
                HToVm.selectSet[0] = new Vim25Api.SelectionSpec();
                HToVm.selectSet[0].name = "visitFolders";

                /// dcToNw 
                Vim25Api.TraversalSpec dcToNw = null;
                dcToNw = new Vim25Api.TraversalSpec();
                dcToNw.name = "dctonw";
                dcToNw.type = "Datacenter";
                dcToNw.path = "networkFolder";
                dcToNw.skip = false;
                dcToNw.skipSpecified = true;
                dcToNw.selectSet = new Vim25Api.SelectionSpec[1];
                dcToNw.selectSet[0] = new Vim25Api.SelectionSpec();
                dcToNw.selectSet[0].name = "visitFolders";

                /// visitFolders 
                Vim25Api.TraversalSpec visitFolders = null;
                visitFolders = new Vim25Api.TraversalSpec();
                visitFolders.name = "visitFolders";
                visitFolders.type = "Folder";
                visitFolders.path = "childEntity";
                visitFolders.skip = false;
                visitFolders.skipSpecified = true;
                // visitFolders is the entry spec. From any Folder it follows childEntity and then
                // offers eight specs, so each child is expanded by whichever spec has a matching
                // type (Folder, Datacenter, ComputeResource, HostSystem or ResourcePool). It lists
                // itself first, so folders nested to any depth are visited.
                visitFolders.selectSet = new Vim25Api.SelectionSpec[8]
                {
     new Vim25Api.SelectionSpec(),
     new Vim25Api.SelectionSpec(),
     new Vim25Api.SelectionSpec(),
     new Vim25Api.SelectionSpec(),
     new Vim25Api.SelectionSpec(),
     new Vim25Api.SelectionSpec(),
     new Vim25Api.SelectionSpec(),
     new Vim25Api.SelectionSpec()
                };
                visitFolders.selectSet[0].name = "visitFolders";
                visitFolders.selectSet[1].name = "dcToHf";
                visitFolders.selectSet[2].name = "dcToVmf";
                visitFolders.selectSet[3].name = "crToH";
                visitFolders.selectSet[4].name = "crToRp";
                visitFolders.selectSet[5].name = "HToVm";
                visitFolders.selectSet[6].name = "rpToVm";
                visitFolders.selectSet[7].name = "dctonw";

                // visitFolders comes first. The other eight are included so that every name used
                // in a selectSet resolves to a spec in the same array.
                return new Vim25Api.SelectionSpec[9]
                {
                      visitFolders,
                      dcToVmf,
                      (Vim25Api.SelectionSpec) dcToNw,
                      (Vim25Api.SelectionSpec) dcToHf,
                      (Vim25Api.SelectionSpec)crToH,
                      (Vim25Api.SelectionSpec)crToRp,
                      (Vim25Api.SelectionSpec)rpToRp,
                      (Vim25Api.SelectionSpec)HToVm,
                      (Vim25Api.SelectionSpec)rpToVm
                };
            }
            catch(Exception st)
            {
                writetrace("Error in buildtraversall " + st.ToString());
            }
            // This fallback is reached only after an exception. It holds eight SelectionSpecs with
            // no names set.
            return new Vim25Api.SelectionSpec[8]
                {
     new Vim25Api.SelectionSpec(),
     new Vim25Api.SelectionSpec(),
     new Vim25Api.SelectionSpec(),
     new Vim25Api.SelectionSpec(),
     new Vim25Api.SelectionSpec(),
     new Vim25Api.SelectionSpec(),
     new Vim25Api.SelectionSpec(),
     new Vim25Api.SelectionSpec()
                };
        }//end of function builldTraversal

        /// <summary>
        /// Turns rows of the form {type, prop1, prop2, ...} into one PropertySpec per distinct
        /// type. Rows that share a type have their properties merged, and repeated properties are
        /// dropped. Example:
        /// {{"VirtualMachine","name"},{"VirtualMachine","name","runtime"},{"Folder"}} yields
        /// VirtualMachine with pathSet name and runtime, and Folder with all=true. Hashtable order
        /// is not fixed, so neither the order of the specs nor the order of the paths is.
        /// </summary>
        public Vim25Api.PropertySpec[] BuildPropertySpecArray(string[][] typeinfo)
        {
            System.Collections.ArrayList pSpecs = new System.Collections.ArrayList();
            try
            {
                writetrace("Entered BuildPropertySpecArray");
                // Eliminate duplicates
                System.Collections.Hashtable tInfo = new System.Collections.Hashtable();
                // tInfo maps each type name to a Hashtable used as a set of property names. The
                // stored values are empty strings and are never read.
                for (int ti = 0; ti < typeinfo.Length; ti++)
                {
                    try
                    {
                        // A null row, or a row with no elements, throws here. The inner catch then
                        // skips that row and moves on to the next.
                        System.Collections.Hashtable props = (System.Collections.Hashtable)tInfo[typeinfo[ti][0]];
                        if (props == null)
                        {
                            props = new System.Collections.Hashtable();
                            tInfo[typeinfo[ti][0]] = props;
                        }
                        // typeSeen makes the loop skip element 0 of the row, which is the type
                        // name, so only the later entries become property paths.
                        bool typeSeen = false;
                        for (int pi = 0; pi < typeinfo[ti].Length; pi++)
                        {
                            try
                            {
                                string prop = typeinfo[ti][pi];
                                if (typeSeen)
                                {
                                    if (!props.Contains(prop))
                                    {
                                        props[prop] = string.Empty;
                                    }
                                }
                                else
                                {
                                    typeSeen = true;
                                }
                            }
                            catch (Exception)
                            {
                            }

                        }
                    }
                    catch (Exception)
                    {

                    }

                }
                foreach (string type in tInfo.Keys)
                {
                    try
                    {
                        Vim25Api.PropertySpec pSpec = new Vim25Api.PropertySpec();
                        System.Collections.Hashtable props = (System.Collections.Hashtable)tInfo[type];
                        pSpec.type = type;
                        // all is true only when no row for this type supplied a property. A single
                        // row with a property makes all false for the whole type, and only the
                        // listed paths are requested.
                        pSpec.all = (props.Count == 0);
                        pSpec.pathSet = new String[props.Count];
                        int pi = 0;
                        foreach (string prop in props.Keys)
                        {
                            pSpec.pathSet[pi++] = prop;
                        }
                        pSpecs.Add(pSpec);
                    }
                    catch (Exception)
                    {
                    }

                }

                // A null typeinfo throws at Length. The outer catch then lets the method return
                // the specs built so far, which in that case is none.
                return (Vim25Api.PropertySpec[])pSpecs.ToArray(typeof(Vim25Api.PropertySpec));
            }
            catch(Exception st)
            {
                writetrace("Entered BuildPropertySpecArray " + st.ToString());
            }
            return (Vim25Api.PropertySpec[])pSpecs.ToArray(typeof(Vim25Api.PropertySpec));
        }//end of function BuildPropertySpecArray

        /// <summary>
        /// Runs one property-collector query for the types and properties in typeinfo. It starts at
        /// root and, when recurse is true, walks the whole inventory below it using
        /// buildFullTraversal. A null collector or root falls back to the service content's
        /// property collector or root folder. The method returns null for a null or empty typeinfo,
        /// and a one-element array holding null if anything throws.
        /// </summary>
        public Vim25Api.ObjectContent[] GetContentsRecursively(ref Vim25Api.VimService service, ref Vim25Api.ServiceContent content, Vim25Api.ManagedObjectReference collector, Vim25Api.ManagedObjectReference root, string[][] typeinfo, bool recurse)
        {
            Vim25Api.ObjectContent[] ocs = new Vim25Api.ObjectContent[1];
            try
            {
                writetrace("Entered GetContentsRecursively");
                if (typeinfo == null || typeinfo.Length == 0)
                {

                    return null;
                }
                Vim25Api.ManagedObjectReference usecoll = collector;
		if (usecoll==null)
		{
	                usecoll = content.propertyCollector;
		}
                Vim25Api.ManagedObjectReference useroot = root;
		if (useroot==null)
		{
	                useroot = content.rootFolder;
		}

                // Without recursion selectSet stays null, so the object spec covers only the root
                // object itself.
                Vim25Api.SelectionSpec[] selectionSpecs = null;
                if (recurse)
                {
                    selectionSpecs = buildFullTraversal();
                }

                Vim25Api.PropertySpec[] pSpecs = BuildPropertySpecArray(typeinfo);

                // Now create Object Spec
                Vim25Api.ObjectSpec objectSpec = null;
                objectSpec = new Vim25Api.ObjectSpec();
                objectSpec.obj = useroot;
                objectSpec.skip = false;
                objectSpec.selectSet = selectionSpecs;

                // Create PropertyFilterSpec using the PropertySpecs 
                // and ObjectSpec created above.
                Vim25Api.PropertyFilterSpec propertyFilterSpec = new Vim25Api.PropertyFilterSpec();
                // The filter pairs every PropertySpec with the one starting object. The traversal
                // specs decide which further objects those property specs are applied to.
                propertyFilterSpec.propSet = pSpecs;
                propertyFilterSpec.objectSet = new Vim25Api.ObjectSpec[]
    {
     objectSpec
    };

                // retrievePropertiesEx receives the service by ref, the chosen collector and this
                // single filter spec wrapped in an array.
                return retrievePropertiesEx(ref service, usecoll, new Vim25Api.PropertyFilterSpec[] { propertyFilterSpec }, null);

            }
            catch (Exception st)
            {
                writetrace("Error in getcontentsrecursively" + st.ToString());
            }
            // This line is reached only after an exception. ocs was created with one slot, which
            // is still null.
            return ocs;
        }//end of function GetContentsRecursively

        /// <summary>
        /// Reads one property of objMor and returns its value cast to a ManagedObjectReference,
        /// using "childEntity" when propName is null. It returns null when the object has no value
        /// for the property, or on any exception, including a value that is not a single
        /// ManagedObjectReference.
        /// </summary>
        public Vim25Api.ManagedObjectReference GetMoRefProp(ref Vim25Api.VimService service, ref Vim25Api.ServiceContent sic, Vim25Api.ManagedObjectReference objMor, string propName)
        {
            Vim25Api.ManagedObjectReference mor = null;
            try
            {
                // A null objMor is logged but not rejected. The lookup still runs, and any
                // exception that follows is caught below.
                if (objMor == null)
                {
                    writetrace("Need an Object Reference to get Contents from.");
                }
                if (propName == null)
                {
                    propName = "childEntity";
                }
                Vim25Api.ObjectContent[] objContent = GetObjectProperties(ref service, ref sic, null, objMor, new String[] { propName });

                Vim25Api.ManagedObjectReference propObject = null;
                // Only the first property of the first returned object is read. A null propSet
                // throws and is caught, while an empty one logs and returns null.
                if (objContent.Length != 0 && objContent[0].propSet.Length != 0)
                {
                    propObject = (Vim25Api.ManagedObjectReference)objContent[0].propSet[0].val;
                }
                else
                {
                    writetrace("Did not find first " + propName + " in " + objMor.type);
                }
                return propObject;
            }
            catch(Exception st)
            {
                writetrace("Error in GetMoRefProp " + st.ToString());
            }
            return mor;
        }//end of function GetMoRefProp


        /// <summary>
        /// Resolves the compute resource's environmentBrowser and asks it, through
        /// QueryConfigTarget, for the networks and datastores available on hostMor. A null result
        /// is turned into an exception so that it reaches the same catch. Callers receive null on
        /// any failure.
        /// </summary>
        public Vim25Api.ConfigTarget getConfigTargetForHost(ref Vim25Api.VimService service, ref Vim25Api.ServiceContent sic, Vim25Api.ManagedObjectReference computeResMor, Vim25Api.ManagedObjectReference hostMor)
        {
            Vim25Api.ConfigTarget configTarget = null;
            try
            {
                writetrace("Entered getConfigTargetForHost");
                Vim25Api.ManagedObjectReference envBrowser = GetMoRefProp(ref service, ref sic, computeResMor, "environmentBrowser");

                configTarget = service.QueryConfigTarget(envBrowser, hostMor);

                if (configTarget == null)
                {
                    throw new Exception("No ConfigTarget found in ComputeResource");
                }
                return configTarget;
            }
            catch (Exception st)
            {
                writetrace("Error getConfigTargetForHost" + st.ToString());
            }
            return configTarget;
        }//end of function getConfigTargetforHost

        
        /// <summary>
        /// Asks the same environment browser, through QueryConfigOption, for the default hardware
        /// of a new VM on hostMor and returns its defaultDevice list. A null option, a null list
        /// and an exception all give null, and only the trace entry tells them apart.
        /// </summary>
        public Vim25Api.VirtualDevice[] getDefaultDevices(ref Vim25Api.VimService service, ref Vim25Api.ServiceContent content, Vim25Api.ManagedObjectReference computeResMor, Vim25Api.ManagedObjectReference hostMor)
        {
            Vim25Api.VirtualDevice[] defaultDev = null;
            try
            {
                writetrace("Entered getDefaultDevices");
                Vim25Api.ManagedObjectReference envBrowser = GetMoRefProp(ref service, ref content, computeResMor, "environmentBrowser");
                Vim25Api.VirtualMachineConfigOption cfgOpt = service.QueryConfigOption(envBrowser, null, hostMor);

                if (cfgOpt == null)
                {
                    writetrace("No VirtualHardwareInfo found in ComputeResource");
                }
                else
                {
                    defaultDev = cfgOpt.defaultDevice;
                    if (defaultDev == null)
                    {
                        writetrace("No Datastore found in ComputeResource");
                    }
                }
            }
            catch (Exception st)
            {
                writetrace("Error in getDefaultDevices" + st.ToString());
            }
            return defaultDev;
        }//end of function getDefaultDevices

         /// <summary>
         /// Wraps a datastore name in square brackets for use in a datastore path, so "ds1" becomes
         /// "[ds1]". A null or empty name becomes "[Local]".
         /// </summary>
         private String getVolumeName(String volName)
        {
            String volformat = null;
            if (volName != null && volName.Length > 0)
            {
                volformat = "[" + volName + "]";
            }
            else
            {
                volformat = "[Local]";
            }
            return volformat;
        }//end of fn getVolumenmae

        /// <summary>
        /// Builds an add-and-create spec for one new flat disk. diskSize is in bytes and is rounded
        /// up to whole KB. number serves as the SCSI unit number and sets a negative temporary device key.
        /// </summary>
        public Vim25Api.VirtualDeviceConfigSpec createVirtualDisk_splitBackup(String volName, int diskCtlrKey, Vim25Api.ManagedObjectReference datastoreRef, long diskSize,string vmdkname,int number)
        {
            // The spec is created before the try, so even after an exception the caller gets a
            // spec object, possibly one without a device.
            Vim25Api.VirtualDeviceConfigSpec diskSpec= new Vim25Api.VirtualDeviceConfigSpec();
            try
            {
                writetrace("Entered createVirtualDisk");
                String volformat = getVolumeName(volName);

                // The create file operation together with the add operation makes the server
                // create a new disk file as well as attach the device.
                diskSpec.fileOperation = Vim25Api.VirtualDeviceConfigSpecFileOperation.create;
                diskSpec.fileOperationSpecified = true;
                diskSpec.operation = Vim25Api.VirtualDeviceConfigSpecOperation.add;
                diskSpec.operationSpecified = true;

                Vim25Api.VirtualDisk disk = new Vim25Api.VirtualDisk();
                Vim25Api.VirtualDiskFlatVer2BackingInfo diskfileBacking = new Vim25Api.VirtualDiskFlatVer2BackingInfo();
                // The path is the bracketed datastore, a space, and then the relative vmdk path,
                // for example "[ds1] newvm/newvm.vmdk".
                diskfileBacking.fileName = volformat+" " + vmdkname;
                diskfileBacking.diskMode = "persistent";

                // Example: number 0 gives key -1 and unit 0, and number 8 gives key -9 and unit 8.
                // Distinct numbers therefore give distinct negative temporary keys.
                disk.key = -(number + 1);
                disk.controllerKey = diskCtlrKey;
                disk.unitNumber = number;

                disk.backing = diskfileBacking;

                // Integer division rounds down, and the remainder test below adds one KB for any
                // leftover bytes: 1,048,576 bytes gives 1024 KB, while 1,048,577 bytes gives 1025
                // KB.
                long diskSizeinKB = (diskSize/1024);

                writetrace("diskfileBacking.fileName disk size in kb::"+ diskSizeinKB.ToString());
                if(diskSize % 1024 != 0)
                {
                    diskSizeinKB = diskSizeinKB + 1;
                    writetrace("diskSize % 1024 != 0 ,after padding diskfileBacking.fileName disk size in kb::"+ diskSizeinKB.ToString());
                }

                disk.capacityInKB = diskSizeinKB;

                // Under the generated serializer, controllerKey and unitNumber are sent only when
                // these Specified flags are true.
                disk.controllerKeySpecified = true;
                disk.unitNumberSpecified = true;

                diskSpec.device = disk;

            }
            catch (Exception st)
            {
                writetrace("Entered createVirtualDisk" + st.ToString());
            }
            return diskSpec;
        }// end of function createvirtualdisk


       
        /// <summary>
        /// Builds the full config spec for a new VM. It queries the host's config target and
        /// default devices, picks the first accessible network and a datastore, then adds SCSI
        /// controllers, one disk per vmdk entry, a floppy, network cards, USB, video, audio and a
        /// CD-ROM. mappedDisks receives, for each vmdk key, the datastore path of the disk created
        /// for it. deviceChange is assigned only at the very end, so after an exception the spec
        /// has at most files set and no device list.
        /// </summary>
        public Vim25Api.VirtualMachineConfigSpec createVmConfigSpec_splitBackup(ref Vim25Api.VimService service, ref Vim25Api.ServiceContent sic, String vmName, String RealVmName, String datastoreName, long diskSizeMB, Vim25Api.ManagedObjectReference computeResMor, Vim25Api.ManagedObjectReference hostMor, Dictionary<string, long> vmdk, ref Dictionary<string, string> mappedDisks, Dictionary<string, string> scscicontrollers, Int32 numcpu = 1, String adapterType = "virtuale1000",String network_adapter1="",String firmware="",int videonumdisplay=0,long videoramsize=0,long videographicsmemory=0,bool bvideoramsizespecified=false,bool bvideo3dsupport=false,String svideo3drender="",bool bvideo3graphicsmemory=false)
        {
            Vim25Api.VirtualMachineConfigSpec configSpec = new Vim25Api.VirtualMachineConfigSpec();
            try
            {
                
                writetrace(" Entered createVmConfigSpec");
                // Both host queries return null on failure. A null configTarget makes the
                // configTarget.network access below throw into the catch.
                Vim25Api.ConfigTarget configTarget = getConfigTargetForHost(ref service, ref sic, computeResMor, hostMor);
                Vim25Api.VirtualDevice[] defaultDevices = getDefaultDevices(ref service, ref sic, computeResMor, hostMor);
		
		// Example: an about.version of "7.0.3" gives vmcompat "7.0", which later allows the HD
		// audio card. A version shorter than three characters leaves vmcompat empty.
		String esxiversion=sic.about.version;

		String vmcompat="";

		if(esxiversion.Length >=3)
		{
			vmcompat=esxiversion.Substring(0,3);
		}

                //NetWork Adapter (First  Network Adapter)
                String networkAdapter = null;
                // Only the name of the first accessible network is kept. Both NICs and the audio
                // backing use this name. When it stays null, no NIC, USB, video or audio device is
                // added.
                if (configTarget.network != null)
                {
                    for (int k = 0; k < configTarget.network.Length; k++)
                    {
                        Vim25Api.NetworkSummary netSummary = (Vim25Api.NetworkSummary)configTarget.network[k].network;
                        if (netSummary.accessible)
                        {
                            networkAdapter = netSummary.name;
                            break;
                        }
                    } //endofLoop
                }

                Vim25Api.ManagedObjectReference datastoreRef = null;
                // A named datastore is taken only if it exists and is accessible. If it exists but
                // is inaccessible, or is not found, datastoreName keeps its value and datastoreRef
                // stays null, so the fallback below does not run.
                if (!String.IsNullOrEmpty(datastoreName))
                {
                    bool foundIt = false;
                    for (int i = 0; i < configTarget.datastore.Length; i++)
                    {
                        Vim25Api.DatastoreSummary dsSummary = (Vim25Api.DatastoreSummary)configTarget.datastore[i].datastore;

                        // Equals is case-sensitive here, so "DS1" does not match "ds1".
                        if (dsSummary.name.Equals(datastoreName))
                        {
                            foundIt = true;
                            writetrace("Specified Datastore " + datastoreName);
                            if (dsSummary.accessible)
                            {
                                datastoreName = dsSummary.name;
                                datastoreRef = dsSummary.datastore;
                                break;
                            }
                            writetrace("Specified Datastore is not accessible");
                            break;
                        }

                    }
                    if (!foundIt)
                    {
                        writetrace("Specified Datastore is not Found");
                    }
                }
                // When no name was given, the first accessible datastore in the config target
                // supplies both the name and the reference.
                if (String.IsNullOrEmpty(datastoreName))
                {
                    bool foundSome = false;
                    for (int i = 0; i < configTarget.datastore.Length; i++)
                    {
                        Vim25Api.DatastoreSummary dsSummary = (Vim25Api.DatastoreSummary)configTarget.datastore[i].datastore;
                        if (dsSummary.accessible)
                        {
                            datastoreName = dsSummary.name;
                            datastoreRef = dsSummary.datastore;
                            foundSome = true;
                            break;
                        }
                    } //end of Loop
                    if (!foundSome)
                    {
                        writetrace("No Datastore found on host");
                    }
                }

                String volformat = getVolumeName(datastoreName);
                Vim25Api.VirtualMachineFileInfo vmfileInfo = new Vim25Api.VirtualMachineFileInfo();
                // vmPathName holds only the bracketed datastore, for example "[ds1]", with no
                // folder or file name.
                vmfileInfo.vmPathName = volformat;
                configSpec.files = vmfileInfo;

                // scsiUnitNumber counts controllers as they are added. Its final value is passed
                // as the controller key for every disk, so all disks attach to the last
                // controller: with two controllers the keys are 1 and 2, and the disks go on key
                // 2. With no controllers it stays 0.
                int scsiUnitNumber = 0;
                List<Vim25Api.VirtualDeviceConfigSpec> deviceConfigSpec = new List<Vim25Api.VirtualDeviceConfigSpec>();

                foreach (KeyValuePair<string, string> controller in scscicontrollers)
                {
                    Vim25Api.VirtualDeviceConfigSpec ctrl = new Vim25Api.VirtualDeviceConfigSpec();
		    // The controller type is chosen by substring of the lowercased value, tested in this
		    // order: "para", "buslogic", "sas", and otherwise LSI Logic parallel. For example
		    // "lsilogic-sas" becomes SAS, while "pvscsi" matches none of them and becomes
		    // parallel.
		    String scsi_controller_type = controller.Value.ToLower();
		    ctrl.operation = Vim25Api.VirtualDeviceConfigSpecOperation.add;

		    ctrl.operationSpecified = true;
                    scsiUnitNumber++;
                   
                    if (scsi_controller_type.Contains("para"))
                    {
                        writetrace("Adding ParaVirtual SCSI controller " + controller.Key);
                        //ScsiCtrl
                        Vim25Api.ParaVirtualSCSIController paravirtual_controller = new Vim25Api.ParaVirtualSCSIController();

                            // For the n-th controller, counting from 1, the bus and unit numbers
                            // are n-1 and the device key is n.
                            paravirtual_controller.busNumber = (scsiUnitNumber - 1);
                            paravirtual_controller.key = scsiUnitNumber;
                            paravirtual_controller.unitNumber = scsiUnitNumber - 1;
                            paravirtual_controller.scsiCtlrUnitNumber = (scsiUnitNumber - 1);
                            paravirtual_controller.sharedBus = Vim25Api.VirtualSCSISharing.noSharing;
                        ctrl.device = paravirtual_controller;
                    }
                    else if (scsi_controller_type.Contains("buslogic"))
                    {
                        writetrace("Adding BusLogic SCSI controller " + controller.Key);
                        Vim25Api.VirtualBusLogicController busLogic_controller = new Vim25Api.VirtualBusLogicController();

                            busLogic_controller.busNumber = (scsiUnitNumber - 1);
                            busLogic_controller.key = scsiUnitNumber;
                            busLogic_controller.unitNumber = scsiUnitNumber - 1;
                            busLogic_controller.scsiCtlrUnitNumber = (scsiUnitNumber - 1);
                            busLogic_controller.sharedBus = Vim25Api.VirtualSCSISharing.noSharing;
                        ctrl.device = busLogic_controller;
                    }
                    else if (scsi_controller_type.Contains("sas"))
                    {
                        writetrace("Adding LSI Logic SAS controller " + controller.Key);
                        Vim25Api.VirtualLsiLogicSASController logicSas_controller = new Vim25Api.VirtualLsiLogicSASController();

                            // The SAS and parallel branches set only the bus number, key and
                            // sharing mode, not the unit numbers.
                            logicSas_controller.busNumber = (scsiUnitNumber - 1);
                            logicSas_controller.key = scsiUnitNumber;
                            logicSas_controller.sharedBus = Vim25Api.VirtualSCSISharing.noSharing;

                        ctrl.device = logicSas_controller;

                    }
                    else
                    {
                        writetrace("Adding LSI Logic Parallel controller " + controller.Key);
                        Vim25Api.VirtualLsiLogicController logicPar_controller = new Vim25Api.VirtualLsiLogicController();

                            logicPar_controller.busNumber = (scsiUnitNumber - 1);
                            logicPar_controller.key = scsiUnitNumber;
                            logicPar_controller.sharedBus = Vim25Api.VirtualSCSISharing.noSharing;

                        ctrl.device = logicPar_controller;
                    }
                    deviceConfigSpec.Add(ctrl);
                }

                // A Motherboard requires CDrom or a floppy connect to IDE
                Vim25Api.VirtualDevice IdeCtlr = null;
                // Picks the first default device whose runtime type name is exactly
                // VirtualIDEController. Without one, no CD-ROM is built or added.
                for (int j = 0; j < defaultDevices.Length; j++)
                {
                    if (defaultDevices[j].GetType().Name.Equals("VirtualIDEController"))
                    {
                        IdeCtlr = defaultDevices[j];
                        break;
                    }
                }
                writetrace("Adding floppy  for vm " + vmName);
                // Floppy
                Vim25Api.VirtualDeviceConfigSpec floppySpec = new Vim25Api.VirtualDeviceConfigSpec();
                floppySpec.operation = Vim25Api.VirtualDeviceConfigSpecOperation.add;
                floppySpec.operationSpecified = true;

                Vim25Api.VirtualFloppy floppy = new Vim25Api.VirtualFloppy();
                Vim25Api.VirtualFloppyDeviceBackingInfo br = new Vim25Api.VirtualFloppyDeviceBackingInfo();
                br.deviceName = "/dev/fd0";
                floppy.backing = br;
                // The floppy gets the fixed key 3 and no controller key, and it is added to the
                // device list unconditionally.
                floppy.key = 3;
                floppySpec.device = floppy;


                // CDROM backing uses DS where .vmdk resides
                Vim25Api.VirtualDeviceConfigSpec cdSpec = null;
                if (IdeCtlr != null)
                {
                    writetrace("Adding CD  for vm " + vmName);
                    cdSpec = new Vim25Api.VirtualDeviceConfigSpec();
                    cdSpec.operation = Vim25Api.VirtualDeviceConfigSpecOperation.add;
                    cdSpec.operationSpecified = true;
                    Vim25Api.VirtualCdrom cdRom = new Vim25Api.VirtualCdrom();
                    Vim25Api.VirtualCdromIsoBackingInfo cdDsk = new Vim25Api.VirtualCdromIsoBackingInfo();
                    cdDsk.datastore = datastoreRef;
                    // The ISO path is the bracketed datastore with "os.iso" appended directly, for
                    // example "[ds1]os.iso". The drive sits at unit 0 of the IDE controller.
                    cdDsk.fileName = volformat + "os.iso";

                    cdRom.backing = cdDsk;
                    cdRom.key = 20;
                    cdRom.controllerKey = IdeCtlr.key;
                    cdRom.controllerKeySpecified = true;
                    cdRom.unitNumberSpecified = true;
                    cdRom.unitNumber = 0;

                    cdSpec.device = cdRom;


                }

                Vim25Api.VirtualDeviceConfigSpec diskSpec = null;
                int k1 = 0;
                foreach (KeyValuePair<string, long> disk in vmdk)
                {
                    writetrace("Adding Disk  for vm " + vmName);

                    string VirtualMachineName = string.Empty;
                    string datastoreFileName = string.Empty;
                    string diskfilename = disk.Key;

                    // A key with a slash after its first character keeps only its file part under
                    // the new folder: "oldvm/disk-2.vmdk" with vmName "newvm" gives
                    // "newvm/disk-2.vmdk". Otherwise the name is built from RealVmName and k1, for
                    // example "newvm/app.vmdk" for k1 0 and "newvm/app_2.vmdk" for k1 2. k1 counts
                    // every disk, so the suffix is the entry's position and not a count of the
                    // unnamed ones.
                    int vmdkindex = diskfilename.LastIndexOf('/');
                    if (vmdkindex > 0)
                    {
                        VirtualMachineName = vmName + diskfilename.Substring(vmdkindex);
                        writetrace("Adding newvmdk" + VirtualMachineName);
                    }
                    else
                    {
                        if (k1 == 0)
                        {
                            VirtualMachineName = vmName + @"/" + RealVmName + ".vmdk";
                        }
                        else
                        {
                           VirtualMachineName = vmName + @"/" + RealVmName + "_" + k1.ToString() + ".vmdk";
                        }
                    }
		    datastoreFileName = getVolumeName(datastoreName) + " " + VirtualMachineName;
                    // Records the source key against the new datastore path, for example "[ds1]
                    // newvm/disk-2.vmdk". Add throws if mappedDisks already holds that key, which
                    // ends the build in the catch.
                    mappedDisks.Add(disk.Key,datastoreFileName);

		    // Unit number 7 is never given to a disk: k1 values 0 to 6 map to units 0 to 6, k1 7
		    // maps to 8 and k1 8 maps to 9. The size passed on is the dictionary value, in bytes.
		    int disknumber = k1 >= 7 ? k1 + 1 : k1;
                    diskSpec = createVirtualDisk_splitBackup(datastoreName, scsiUnitNumber, datastoreRef, disk.Value, VirtualMachineName,disknumber);


		    deviceConfigSpec.Add(diskSpec);
                    k1++;
                }

		// All five specs are created up front, but each is added to deviceChange only under the
		// conditions further down, so an unfilled one is never returned.
		Vim25Api.VirtualDeviceConfigSpec nicSpec1=new Vim25Api.VirtualDeviceConfigSpec();
		Vim25Api.VirtualDeviceConfigSpec nicSpec2=new Vim25Api.VirtualDeviceConfigSpec();
		Vim25Api.VirtualDeviceConfigSpec usbcontrollerspec =new Vim25Api.VirtualDeviceConfigSpec();
		Vim25Api.VirtualDeviceConfigSpec audiocontrollerspec =new Vim25Api.VirtualDeviceConfigSpec();
		Vim25Api.VirtualDeviceConfigSpec videocontrollerspec =new Vim25Api.VirtualDeviceConfigSpec();

                if (networkAdapter != null)
                {
		     writetrace("Adding network_adapter 1 card for vm " + vmName);

		    nicSpec1.operation=Vim25Api.VirtualDeviceConfigSpecOperation.add;
		    nicSpec1.operationSpecified=true;

                    //NetworkAdapterCard
                    Vim25Api.VirtualEthernetCard nic = new Vim25Api.VirtualPCNet32();
                    // The adapter name is matched case-insensitively, and an unknown name falls to
                    // VirtualE1000. The initial VirtualPCNet32 is always replaced by the switch.
                    switch(adapterType.ToLower())
                    {
                        case "virtualvmxnet": nic=new Vim25Api.VirtualVmxnet();break;
                        case "virtualvmxnet2": nic=new Vim25Api.VirtualVmxnet2();break;
                        case "virtualvmxnet3": nic=new Vim25Api.VirtualVmxnet3();break;
                        case "virtualpcnet32": nic=new Vim25Api.VirtualPCNet32();break;
                        case "virtuale1000": nic=new Vim25Api.VirtualE1000();break;
                        case "virtuale1000e": nic=new Vim25Api.VirtualE1000e();break;
                        default:nic=new Vim25Api.VirtualE1000();break;
                    }
                    Vim25Api.VirtualEthernetCardNetworkBackingInfo nicBacking = new Vim25Api.VirtualEthernetCardNetworkBackingInfo();
                    nicBacking.deviceName = networkAdapter;
                    nic.wakeOnLanEnabled = true;
                    nic.wakeOnLanEnabledSpecified = true;
                    Vim25Api.VirtualDeviceConnectInfo nicconnectInfo = new Vim25Api.VirtualDeviceConnectInfo();
                    nicconnectInfo.connected = true;
                    nicconnectInfo.startConnected = true;
                    nicconnectInfo.startConnected = true;
                    // "generated" leaves the choice of MAC address to the server.
                    nic.addressType = "generated";

                    nic.backing = nicBacking;
                    // The added devices use fixed keys: 4 and 5 for the NICs, 6 for USB, 50 for
                    // audio, 3 for the floppy and 20 for the CD-ROM.
                    nic.key = 4;
                    nic.connectable = nicconnectInfo;

		    nicSpec1.device=nic;
                }
                else
                {
                    writetrace("no network found on the host");
                }
		// The second NIC is built only when network_adapter1 has more than one character. That
		// value selects the adapter type through the same mapping, and the card uses the same
		// network name as the first NIC.
		if(network_adapter1.Length >1)
		{
                    writetrace("Adding network_adapter 2 card for vm " + vmName);

		    nicSpec2.operation=Vim25Api.VirtualDeviceConfigSpecOperation.add;
		    nicSpec2.operationSpecified=true;

                    //NetworkAdapterCard
                    Vim25Api.VirtualEthernetCard nic = new Vim25Api.VirtualPCNet32();
                    switch(network_adapter1.ToLower())
                    {
                        case "virtualvmxnet": nic=new Vim25Api.VirtualVmxnet();break;
                        case "virtualvmxnet2": nic=new Vim25Api.VirtualVmxnet2();break;
                        case "virtualvmxnet3": nic=new Vim25Api.VirtualVmxnet3();break;
                        case "virtualpcnet32": nic=new Vim25Api.VirtualPCNet32();break;
                        case "virtuale1000": nic=new Vim25Api.VirtualE1000();break;
                        case "virtuale1000e": nic=new Vim25Api.VirtualE1000e();break;
                        default:nic=new Vim25Api.VirtualE1000();break;
                    }
                    Vim25Api.VirtualEthernetCardNetworkBackingInfo nicBacking = new Vim25Api.VirtualEthernetCardNetworkBackingInfo();
                    nicBacking.deviceName = networkAdapter;
                    nic.wakeOnLanEnabled = true;
                    nic.wakeOnLanEnabledSpecified = true;
                    Vim25Api.VirtualDeviceConnectInfo nicconnectInfo = new Vim25Api.VirtualDeviceConnectInfo();
                    nicconnectInfo.connected = true;
                    nicconnectInfo.startConnected = true;
                    nicconnectInfo.startConnected = true;
                    nic.addressType = "generated";

                    nic.backing = nicBacking;
                    nic.key = 5;
                    nic.connectable = nicconnectInfo;

		    nicSpec2.device=nic;
		}

                if (networkAdapter != null)
                {
		     writetrace("Adding usb card for vm " + vmName);
		    usbcontrollerspec.operation=Vim25Api.VirtualDeviceConfigSpecOperation.add;
		    usbcontrollerspec.operationSpecified=true;
                    // The USB controller has EHCI and auto-connect enabled, and its device array
                    // holds a single zero entry.
                    Vim25Api.VirtualUSBController usbcontroller = new Vim25Api.VirtualUSBController();
                    usbcontroller.ehciEnabled = true;
                    usbcontroller.autoConnectDevices=true;
                    usbcontroller.autoConnectDevicesSpecified = true;
                    Vim25Api.VirtualDeviceConnectInfo nicconnectInfo = new Vim25Api.VirtualDeviceConnectInfo();
                    nicconnectInfo.connected = true;
                    nicconnectInfo.startConnected = true;
                    nicconnectInfo.startConnected = true;
                    usbcontroller.connectable=nicconnectInfo;
                    usbcontroller.key=6;
                    usbcontroller.device = new Int32[1];

		    usbcontrollerspec.device=usbcontroller;
                }

		if(networkAdapter !=null)
		{
		    writetrace("Adding audio card for vm " + vmName);
		    audiocontrollerspec.operation=Vim25Api.VirtualDeviceConfigSpecOperation.add;
		    audiocontrollerspec.operationSpecified=true;
		    Vim25Api.VirtualHdAudioCard audiocontroller = new  Vim25Api.VirtualHdAudioCard();
		    audiocontroller.key = 50;
		    audiocontroller.controllerKeySpecified = true;

		    Vim25Api.VirtualSoundCardDeviceBackingInfo audiobackingInfo = new Vim25Api.VirtualSoundCardDeviceBackingInfo();
		    audiobackingInfo.deviceName = networkAdapter;
		    audiocontroller.backing = audiobackingInfo;

		     audiocontrollerspec.device=audiocontroller;
		
		}

		if(networkAdapter !=null)
		{
		    writetrace("Adding Video card for vm " + vmName);
		    videocontrollerspec.operation=Vim25Api.VirtualDeviceConfigSpecOperation.add;
		    videocontrollerspec.operationSpecified=true;

		    Vim25Api.VirtualMachineVideoCard videocontroller= new Vim25Api.VirtualMachineVideoCard();

		    // Video RAM of zero or less falls back to 4096 KB. The display count is used only when
		    // it is above 1, so 0 and 1 both give one display.
		    if(videoramsize >0)
		    {
		    videocontroller.videoRamSizeInKB=videoramsize;
		    }
		    else
		    {
		    videocontroller.videoRamSizeInKB=4096;
		    }
		    if(videonumdisplay > 1)
		    {
		    videocontroller.numDisplays=videonumdisplay;
		    }
		    else
		    {
		    videocontroller.numDisplays=1;

		    }
		    if(videographicsmemory >0)
		    {
		    videocontroller.graphicsMemorySizeInKB=videographicsmemory;
		    }
		    // graphicsMemorySizeInKBSpecified follows the caller's flag regardless of the size
		    // test above. enable3DSupportSpecified is false, so under the generated serializer the
		    // enable3DSupport value is not sent.
		    videocontroller.graphicsMemorySizeInKBSpecified=bvideo3graphicsmemory;
		    videocontroller.enable3DSupport=bvideo3dsupport;//enable 3d support default is false
		    videocontroller.enable3DSupportSpecified=false;
		    videocontroller.use3dRenderer=svideo3drender;

		     videocontrollerspec.device=videocontroller;
		    
		}
                // deviceChange ends up ordered as controllers, disks, floppy, first NIC, optional
                // second NIC, USB and video, followed by audio and the CD-ROM when their
                // conditions hold.
                deviceConfigSpec.Add(floppySpec);

                if (networkAdapter != null)
                {
                deviceConfigSpec.Add(nicSpec1);
                if (network_adapter1.Length >1)
                {
                    deviceConfigSpec.Add(nicSpec2);
                }

		deviceConfigSpec.Add(usbcontrollerspec);

                deviceConfigSpec.Add(videocontrollerspec);
                }

		// Audio is added only when a network was found and vmcompat is 6.5, 6.7, 7.0 or 8.0. For
		// example, an about.version of "8.0.2" adds it, while "6.0.0" does not.
		if(networkAdapter != null && (vmcompat=="6.5" || vmcompat=="6.7" || vmcompat=="7.0" || vmcompat=="8.0"))
	        {
			writetrace("Adding hdaudio card ");
			deviceConfigSpec.Add(audiocontrollerspec);
		}

                if (IdeCtlr != null)
                {
                    deviceConfigSpec.Add(cdSpec);
                }

                

                // This is assigned last, so an exception anywhere above leaves deviceChange unset.
                configSpec.deviceChange= deviceConfigSpec.ToArray(); 

            }//endof try
            catch (Exception st)
            {
                writetrace("Error in CreateVmconfigSpec " + st.ToString());
            }
            return configSpec;
        }//end of function createConfigSpec
    }
}

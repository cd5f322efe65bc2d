/*
 * Builds the PowerShell script text run against storage nodes; each method returns a fixed
 * template and takes no arguments. Templates carry bracketed placeholders such as
 * [$MiverelNodesParams$] named after the MiverelCommandParameters values. Most sit unquoted, so
 * whatever replaces them must itself be a valid PowerShell expression. Each script leaves its
 * output, usually JSON, in $commandResult. Each node entry is indexed as host, port, user and
 * password for New-SWServer. Some scripts walk every node, others use only the first, and several
 * dot-source a helper .ps1 under the remote root folder path.
 */
using System;

namespace Miverel.PowershellClient
{
    public class MiverelPowershellCommands
    {
        /// <summary>
        /// Connects to every node and, for each device of each target, adds SerialId from its
        /// property bag and a ReplicationFactor. That factor is 1 for "Image file" and partner
        /// count plus one for "HA Image", so two partners give 3. Only each target's first device
        /// is attached as Device. A node that cannot connect or throws is skipped after a
        /// best-effort disconnect. Targets from all nodes are then deduplicated by Alias and
        /// serialized at depth 5.
        /// </summary>
        public static string GetTargetsCommand()
        {
            // Passed through string.Format with no arguments, so every literal brace in the script
            // is doubled; a single stray brace would throw FormatException.
            return string.Format(@"
            $allTargets = New-Object System.Collections.ArrayList($null)
            Import-Module MiveRelX
            $MiveRelNodes = [$MiverelNodesParams$]
            Foreach ($MiveRelNode in $MiveRelNodes)
            {{
            try {{
            $MiveRelServer = New-SWServer -host $MiveRelNode[0] -port $MiveRelNode[1] -user $MiveRelNode[2] -password $MiveRelNode[3]
            
                            $MiveRelServer.Connect()
                            if ($MiveRelServer.Connected)
                            {{
                                $targets = $MiveRelServer.Targets
                                foreach($target in $targets)
                                {{                        
                                    foreach($device in $target.Devices)
                                    {{
                                    #$device.Partners.Count
                                        $device | Add-Member SerialId $device.GetPropertyValue('SerialId')
                                        if($device.DeviceType -eq ""Image file"")
                            {{  $replicationFactor = 1}}
                            elseif($device.DeviceType -eq ""HA Image"")
                            {{
                                $replicationFactor = $device.Partners.Count + 1
                            }}
                            $device | Add-Member ReplicationFactor $replicationFactor
                        }}
                        $devices = $target.Devices | select * -first 1
                        
                            $target | Add-Member Device $devices
            $allTargets.Add($target) | out-null
                    }}
                    # $allTargets = @($allTargets) + @($targets)
                    $MiveRelServer.Disconnect()
                }}
                else
                {{
                $errorMessage+=""`tException: Connection to $MiveRelNode could not be established""
                }}
            }}
            catch 
            {{
            $errorMessage+=""`tException: $($_.Exception.Message)""
            if($MiveRelServer.Connected -eq $true){{
            $MiveRelServer.Disconnect()}}
            }}
            }}   
            $commandResult = $alltargets | Sort-Object -Property Alias -Unique | convertto-json -depth 5");
        }

        /// <summary>
        /// Uses only the first node and the first device whose SerialId equals [$DiskSerialId$].
        /// ExtendDevice receives new size minus current size in MB: 10 GB requested over 12 GB
        /// present gives 10240 - 12288 = -2048. Its JSON goes to the pipeline rather than into
        /// $commandResult. Any error disconnects and is rethrown with an "Exception" prefix.
        /// </summary>
        public static string ShrinkSizeDisk()
        {
            return string.Format(@"        
                    Import-Module MiveRelX
                    $newSize = [$DeviceSize$]
                    try {{
                $MiveRelNodes = [$MiverelNodesParams$]
                    $MiveRelServer = New-SWServer -host $MiveRelNodes[0][0] -port $MiveRelNodes[0][1] -user $MiveRelNodes[0][2] -password $MiveRelNodes[0][3]

                                    $MiveRelServer.Connect()
                                    if ($MiveRelServer.Connected)
                                    {{
                                        $device = $MiveRelServer.Devices | where {{$_.GetPropertyValue('SerialId') -eq '[$DiskSerialId$]'}} | select -First 1

                                               $device.ExtendDevice(($newSize - $device.Size)/ 1MB) | convertto-json
                                                $MiveRelServer.Disconnect()
                                                }}
                    }}
                    catch
                    {{
                        if($MiveRelServer.Connected -eq $true){{
                        $MiveRelServer.Disconnect()}}
                    throw ""Exception $($_.Exception.Message)""
                    }} ");
        }

        /// <summary>
        /// Collects every device with the requested SerialId and sorts HA Image devices first,
        /// since a descending sort on a boolean puts true ahead of false. It then extends the first
        /// device by (requested minus current) / 1MB, so 20 GB over 10 GB gives 10240. Empty
        /// ExtendDevice output becomes a diagnostic line starting with "success", the word in
        /// MiverelConstants.SuccessResponseMessage. No match throws, and the catch rethrows with
        /// the three sizes, which stay 0 if reading failed first.
        /// </summary>
        public static string ExtendDiskSize()
        {
            return string.Format(@"
            $HASize = [$DeviceSize$]
            $deviceSize = 0
            $extendSize = 0
            $devicesCount = 0
          
            Import-Module MiveRelX
            try {{
            $MiveRelNodes = [$MiverelNodesParams$]
            $MiveRelServer = New-SWServer -host $MiveRelNodes[0][0] -port $MiveRelNodes[0][1] -user $MiveRelNodes[0][2] -password $MiveRelNodes[0][3]

                            $MiveRelServer.Connect()
                            if ($MiveRelServer.Connected)
                            {{
                                $devices = $MiveRelServer.Devices | where {{$_.GetPropertyValue('SerialId') -eq '[$DiskSerialId$]'}} | Sort-Object -Descending {{$_.GetPropertyValue('DeviceType') -eq 'HA Image'}}
                                $device = $devices | select -First 1
                                if($device -ne $null)
                                {{
                                    $deviceSize = $device.Size                               
                                    $extendSize = $HASize - $device.Size                        
                                    $devType = $device.DeviceType
                                    $devicesCount = $devices.Count
                                    $commandResult = $device.ExtendDevice((($HASize - $device.Size) / 1MB) ) | ConvertTo-Json         
                                    if([string]::IsNullOrEmpty($commandResult)) 
                                    {{      
                                        $commandResult = ""success. HASize: $HASize. DeviceSize: $deviceSize. ExtendSize: $extendSize. Device type: $devType. Devices count: $devicesCount"" 
                                    }}                                        
                                }}
                                else
                                {{
                                     throw ""Device with id: [$DiskSerialId$] was not found""
                                }}
                               
                                $MiveRelServer.Disconnect()
                            }}
            }}
            catch
            {{
                            if ($MiveRelServer.Connected -eq $true){{
                                $MiveRelServer.Disconnect()}}
            throw ""HA size: $HASize, DeviceSize: $deviceSize, Extend size: $extendSize. Exception: $($_.Exception.Message)""
            }}");
        }

        /// <summary>
        /// Dot-sources get_storage_info.ps1 and hands all nodes to its GetStorageInfo function. The
        /// root path is joined to the file name by plain concatenation, so the substituted value
        /// must end with a path separator; unlike the add and remove scripts, there is no wait for
        /// the file.
        /// </summary>
        public static string GetStorageInfo() =>
          string.Format(@"
                $scriptPath = [$RemoteRootFolderPath$]+'get_storage_info.ps1'
                                    . $scriptPath
                $MiveRelNodes = [$MiverelNodesParams$]
                $commandResult = GetStorageInfo $MiveRelNodes | ConvertTo-Json -depth 5");

        /// <summary>
        /// Only the first node is used; the connection is closed after reading.
        /// </summary>
        public static string GetLicenseInfo() =>
            string.Format(@"
$MiveRelNode = ([$MiverelNodesParams$])[0]
$server = New-SWServer -host $MiveRelNode[0] -port $MiveRelNode[1] -user $MiveRelNode[2] -password $MiveRelNode[3]
$server.Connect()
$commandResult = $server.LicenseInfo | ConvertTo-Json
$server.Disconnect()");

        /// <summary>
        /// Checks once a second for add_device.ps1, up to 15 times (about 15 seconds), and rethrows
        /// the not-found message after the last miss. It then dot-sources the file and calls
        /// AddDevice positionally with name, size, replication factor, nodes, cache mode and cache
        /// size. Name and cache mode sit inside double quotes. Size, replication factor and cache
        /// size must be numeric expressions.
        /// </summary>
        public static string AddDeviceDisk()
        {
            return string.Format(@"
                    $scriptPath = [$RemoteRootFolderPath$]+'add_device.ps1'
                    $retryAttempts = 15
                    do
                    {{
                        try
                        {{  
                            if(![System.IO.File]::Exists($scriptPath)){{ throw ""File $scriptPath not found"" }} 
                            break
                        }}
                        catch
                        {{
                            Sleep -s 1
                            $retryAttempts--               
                            if($retryAttempts -eq 0)
                            {{
                                throw ""Exception $($_.Exception.Message)""
                            }}
                        }}  
                    }}
                    while ($retryAttempts -gt 0)

                    .$scriptPath
                    $MiveRelNodes = [$MiverelNodesParams$]
                    $DeviceSize = [$DeviceSize$]
                    $CacheSize= [$CacheSize$]
                    $Device  = AddDevice ""[$DiskName$]"" $DeviceSize [$ReplicationFactor$] $MiveRelNodes ""[$CacheMode$]"" $CacheSize                  
                    $commandResult = $device | ConvertTo-Json -Depth 3"); 
        }

        /// <summary>
        /// Uses the same 15-attempt wait for remove_disk.ps1, then calls RemoveDeviceDirectories
        /// once per node. $commandResult is the JSON string "success" whenever no exception
        /// escapes, whatever the per-node calls return.
        /// </summary>
        public static string RemoveDeviceFolders()
        {
            return string.Format(@"
            $scriptPath = [$RemoteRootFolderPath$]+'remove_disk.ps1' 
            $retryAttempts = 15       
            do
            {{
                try
                {{  
                    if(![System.IO.File]::Exists($scriptPath)){{ throw ""File $scriptPath not found"" }}
                    break
                }}
                catch
                {{
                     Sleep -s 1
                     $retryAttempts--
                     if($retryAttempts -eq 0)
                     {{
                         throw ""Exception $($_.Exception.Message)""
                     }}
                }}  
            }}
            while ($retryAttempts -gt 0)
            .$scriptPath 
            $MiveRelNodes = [$MiverelNodesParams$]
            foreach($node in $MiveRelNodes)
            {{
                RemoveDeviceDirectories $node
            }}
            $commandResult = 'success' | convertto-json -compress");
        }

        /// <summary>
        /// Shares remove_disk.ps1 and its wait loop with RemoveDeviceFolders but calls RemoveDisk
        /// once with the target name and all nodes, compressing the result to one JSON line.
        /// </summary>
        public static string RemoveDisk()
        {
            return string.Format(@"
            $scriptPath = [$RemoteRootFolderPath$]+'remove_disk.ps1' 
            $retryAttempts = 15       
            do
            {{
                try
                {{  
                    if(![System.IO.File]::Exists($scriptPath)){{ throw ""File $scriptPath not found"" }}
                    break
                }}
                catch
                {{
                     Sleep -s 1
                     $retryAttempts--
                     if($retryAttempts -eq 0)
                     {{
                         throw ""Exception $($_.Exception.Message)""
                     }}
                }}  
            }}
            while ($retryAttempts -gt 0)
            .$scriptPath 
            $MiveRelNodes = [$MiverelNodesParams$]
            $commandResult = RemoveDisk ""[$TargetName$]"" $MiveRelNodes | convertto-json -compress");
        }

        /// <summary>
        /// Builds one object per reachable node with its host value and the free MB of its first
        /// storage pool; unreachable or failing nodes are simply absent. With exactly one entry,
        /// ConvertTo-Json emits a single object rather than an array.
        /// </summary>
        public static string GetNodesFreeSpace()
        {
            // A plain verbatim string, not passed through string.Format, so braces stay single;
            // wrapping it in string.Format would require doubling them.
            return @"
$MiveRelNodes = [$MiverelNodesParams$]
$nodes = New-Object System.Collections.ArrayList
Foreach ($MiveRelNode in $MiveRelNodes)
{
try{
$MiveRelServer = New-SWServer -host $MiveRelNode[0] -port $MiveRelNode[1] -user $MiveRelNode[2] -password $MiveRelNode[3]
$MiveRelServer.Connect()
if ($MiveRelServer.Connected)
{
$node = new-object -TypeName psobject -Property @{
""NodeNmae"" = $MiveRelNode[0];
""FreeSpace"" = $MiveRelServer.StoragePools[0].AvailSpaceMB;}
$nodes.Add($node) | Out-Null
$MiveRelServer.Disconnect()
}
else
{
$errorMessage+=""`tException: Connection to $MiveRelNode could not be established""
}
}
catch 
{$errorMessage+=""`tException: $($_.Exception.Message)""
if($MiveRelServer.Connected -eq $true){
$MiveRelServer.Disconnect()}
}
}
$commandResult = $nodes | ConvertTo-Json";
        }

        /// <summary>
        /// Reads IPv4 addresses of interfaces whose alias contains Ethernet on the machine running
        /// the script, with no node placeholder. ConvertTo-Json turns a single piped object into an
        /// object, so output starting with '{' is wrapped in brackets, and no output becomes "[]".
        /// Every case therefore yields a JSON array: one address gives [{...}].
        /// </summary>
        public static string GetNodeIpAliases()
        {
            return @"
 $ipAliases = Get-NetIPAddress -InterfaceAlias '*Ethernet*' -AddressFamily 'IPv4' | select IpAddress
$commandResult = $ipAliases | ConvertTo-Json
if ($commandResult -eq $null) {$commandResult = ""[]""}
elseif($commandResult[0] -eq '{'){$commandResult = $commandResult.Insert(0,""[""); $commandResult += ""]""}
";
        }

        /// <summary>
        /// Uses the first node only. The first storage pool's path is cut to its drive qualifier
        /// (D:\Pool gives D:) to find the matching Win32_Volume, whose Capacity and FreeSpace
        /// become Size and SizeRemaining. FreePhysicalMemory is in KB, so 8388608 / 1024 gives 8192
        /// MB. The node JSON is embedded as a string in Body of an Errors/Body wrapper matching
        /// MiverelResponseType, so it needs a second parse. When the node is unreachable, Body is
        /// empty.
        /// </summary>
        public static string GetNodeSpaceInfo()
        {
            return @"
$MiveRelNode = ([$MiverelNodesParams$])[0]
     try
    {   
    $MiveRelServer = New-SWServer -host $MiveRelNode[0] -port $MiveRelNode[1] -user $MiveRelNode[2] -password $MiveRelNode[3]
        $MiveRelServer.Connect()
        if ($MiveRelServer.Connected)
        {
            $MiverelPoolDriverLetter = Split-Path -Path $MiveRelServer.StoragePools[0].Path -Qualifier
            $volume = Get-WmiObject -Class Win32_Volume | where-object { $_.DriveLetter -eq $MiverelPoolDriverLetter}            
            $pool = $volume | select-object -Property @{ Name = ""Size""; Expression = {$_.Capacity} }, @{ Name = ""SizeRemaining""; Expression = {$_.FreeSpace} }
            $pool | Add-Member StoragePoolPath $MiveRelServer.StoragePools[0].Path

            $availableCacheSize = (Get-WmiObject Win32_OperatingSystem).FreePhysicalMemory / 1024

            $node = new-object -TypeName psobject -Property @{
                #'NodeName' = $env:computername;                
                'StoragePool' = $pool;
                'AvailableCacheSizeMb' = $availableCacheSize;}
            $MiveRelServer.Disconnect()
        }
        else
        {
            $errorMessage+=""`tException: Connection to $MiveRelNode could not be established""
        }
    }
    catch 
    {
        $errorMessage+=""`tException: $($_.Exception.Message)""
        if($MiveRelServer.Connected -eq $true){
        $MiveRelServer.Disconnect()}
    }
    $commandResult = $node | ConvertTo-Json
    $commandResult = (New-Object -TypeName psobject -Property @{'Errors'= @($errorMessage); 'Body'=""$commandResult""; }) | convertto-json -Compress";
        }

        /// <summary>
        /// Uses the same Errors/Body wrapper, but Body holds the first node's active interfaces as
        /// JSON. @() forces an array, so a node with one interface still serializes as a list. A
        /// failed connection leaves Body null and puts the message into Errors, without the tab
        /// prefix the other scripts add.
        /// </summary>
        public static string GetStorageNodeInterfaces()
        {
            return @"
$MiveRelNode = ([$MiverelNodesParams$])[0]
 try{
    $MiveRelServer = New-SWServer -host $MiveRelNode[0] -port $MiveRelNode[1] -user $MiveRelNode[2] -password $MiveRelNode[3]
    $MiveRelServer.Connect()
    if ($MiveRelServer.Connected)
    {
        $interfaces = @($MiveRelServer.ActiveInterfaces) | convertto-json
        $MiveRelServer.Disconnect()
    }
    else
    {
         $errorMessage+=""Connection to $MiveRelNode could not be established""
    }
}
catch {
    $errorMessage+=$_.Exception.Message
    if($MiveRelServer.Connected -eq $true){
        $MiveRelServer.Disconnect()}
}
$commandResult = (New-Object -TypeName psobject -Property @{'Errors'= @($errorMessage); 'Body'=$interfaces; }) | convertto-json -Compress";
        }
    }
}

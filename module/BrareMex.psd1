# Module manifest of BrareMex: PowerShell 7 loads modules, not snap-ins, so this manifest loads
# the cmdlet assemblies.
@{
    ModuleVersion = '1.0.0'
    GUID = '6f0c2d9e-4b71-4c1a-9a53-2f8e7d1b6c40'
    Description = 'BrareMex gateway management cmdlets'
    PowerShellVersion = '7.6'
    NestedModules = @('BelraVel.dll', 'OmgPowerShell.dll')
    CmdletsToExport = '*'
    FunctionsToExport = @()
    AliasesToExport = @()
    VariablesToExport = @()
}

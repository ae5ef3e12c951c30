using System;
using System.Collections.Generic;
using System.Reflection;

namespace Valvavel.Core.Common.ResourceUpdate
{
    /// <summary>
    /// Abstracts the retrieval of update scripts by looking for methods with the
    /// UpdateFrom- and UpdateToAttributes.
    /// </summary>
    public class DefaultUpdateProcedureProvider : IUpdateProcedureProvider
    {
        #region Private fields
        /// <summary>
        /// Holds every update step added so far; duplicates are kept, and order is the order of
        /// adding.
        /// </summary>
        private List<UpdateScriptInfo> _scriptInfos = new List<UpdateScriptInfo>();
        #endregion

        #region Protected properties
        protected IList<UpdateScriptInfo> ScriptInfos { get { return _scriptInfos; } }
        #endregion

        #region Constructors
        public DefaultUpdateProcedureProvider() { }

        public DefaultUpdateProcedureProvider(Type actionType)
        {
            if(actionType == null)
                throw new ArgumentNullException("actionType");

            AddActionType(actionType);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Adds a type containing (public static) methods decorated with
        /// UpdateFromVersionAttribute and UpdateToVersionAttribute.
        /// </summary>
        /// <param name="actionType">
        /// The type containing updater methods
        /// </param>
        public void AddActionType(Type actionType)
        {
            if(actionType == null)
                throw new ArgumentNullException("actionType");

            InternalAddActionType(actionType, null);
        }

        /// <summary>
        /// Adds an object (instance method) whose methods are decorated with
        /// UpdateFromVersionAttribute and UpdateToVersionAttribute.
        /// </summary>
        /// <param name="target">
        /// The type containing updater methods
        /// </param>
        public void AddActionObject(Object target)
        {
            if(target == null)
                throw new ArgumentNullException("target");

            InternalAddActionType(target.GetType(), target);
        }

        /// <summary>
        /// Static methods when target is null, instance methods otherwise; only public methods
        /// declared on the type itself are inspected, not inherited ones.
        /// </summary>
        private void InternalAddActionType(Type actionType, Object target)
        {
            List<UpdateScriptInfo>  addedScriptInfos;

            addedScriptInfos = new List<UpdateScriptInfo>();

            //  Look for methods decorated with UpdateFromVersionAttribute
            //  and UpdateToVersionAttribute than have the proper signature
            //  and then added them to the _scriptInfos list, creating a delegate
            //  of the proper type to invoke the method.
            foreach(MethodInfo method in
                actionType.GetMethods(
                    BindingFlags.DeclaredOnly |
                    (target == null ? BindingFlags.Static : BindingFlags.Instance) |
                    BindingFlags.Public))
            {
                // method must return void and have no parameters
                if(!(method.ReturnType != typeof(void) ||
                     method.GetParameters().Length != 0))
                {
                    Object[] updateTo;
                    Object[] updateFrom;

                    updateTo =
                        method.GetCustomAttributes(typeof(UpdateToVersionAttribute), false);
                    updateFrom =
                        method.GetCustomAttributes(typeof(UpdateFromVersionAttribute), false);

                    // ensure updater most contain both update-from and update-to
                    // version attributes.
                    if(updateTo != null && updateTo.Length == 1 &&
                       updateFrom != null && updateFrom.Length == 1)
                    {
                        ResourceVersion      sourceVersion;
                        ResourceVersion      targetVersion;
                        UpdateMethod         updateMethod;

                        try
                        {
                            sourceVersion =
                                ((UpdateFromVersionAttribute)updateFrom[0]).SourceVersion;

                            targetVersion =
                                ((UpdateToVersionAttribute)updateTo[0]).TargetVersion;

                            //  Create delegate of type UpdateMethod to call
                            //  the updater method.
                            updateMethod =
                                (UpdateMethod)Delegate.CreateDelegate(typeof(UpdateMethod), target,
                                                                      method, true);
                        }
                        catch
                        {
                            // A method whose attributes or delegate binding fail is skipped
                            // quietly instead of aborting the whole type.
                            continue;
                        }

                        addedScriptInfos.Add(
                            new UpdateScriptInfo(
                                sourceVersion, targetVersion,
                                updateMethod));
                    }
                }
            }

            // Adds all found methods in one step after scanning completes.
            _scriptInfos.AddRange(addedScriptInfos);
        }

        /// <summary>
        /// Adds a range of pre-created UpdateScriptInfo objects.
        /// </summary>
        public void AddScriptInfos(IEnumerable<UpdateScriptInfo> scriptInfos)
        {
            if(scriptInfos == null)
                throw new ArgumentNullException("scriptInfos");

            _scriptInfos.AddRange(scriptInfos);
        }

        /// <summary>
        /// Adds a pre-created UpdateScriptInfo object to the list.
        /// </summary>
        public void AddScriptInfo(UpdateScriptInfo scriptInfo)
        {
            if(scriptInfo == null)
                throw new ArgumentNullException("scriptInfo");

            _scriptInfos.Add(scriptInfo);
        }

        /// <summary>
        /// Returns null when no chain of steps reaches the target, and otherwise the shortest chain
        /// found, in order of application.
        /// </summary>
        public ICollection<UpdateScriptInfo>
            GetUpdateScriptInfos(
                ResourceVersion currentVersion,
                ResourceVersion targetVersion,
                UpdateCompatibilitySetting compatibilitySetting)
        {
            return InternalGetUpdateScripts(currentVersion, targetVersion, compatibilitySetting, new List<ResourceVersion>());
        }

        private List<UpdateScriptInfo>
            InternalGetUpdateScripts(
                ResourceVersion databaseVersion,
                ResourceVersion targetVersion,
                UpdateCompatibilitySetting compatibilitySetting,
                List<ResourceVersion> soughtVersions)
        {
            List<UpdateScriptInfo>                  possibleScriptsThatTargetsTargerVersion;

            // Try to find all possible updater methods that target the target version.
            possibleScriptsThatTargetsTargerVersion = GetScriptsTargeting(targetVersion, compatibilitySetting);

            // none found ? => we failed
            if(possibleScriptsThatTargetsTargerVersion.Count == 0)
                return null;

            // Try to find an update script that matches the target and source versions exactly.
            UpdateScriptInfo                        exactScriptInfo;

            exactScriptInfo =
                possibleScriptsThatTargetsTargerVersion.Find(
                    delegate(UpdateScriptInfo scriptInfo)
                    {
                        // Compares versions with ==, so a result depends on ResourceVersion's
                        // equality operator.
                        return scriptInfo.SourceVersion == databaseVersion;
                    });

            // found an exact match => we are done.
            if(exactScriptInfo != null)
                return new List<UpdateScriptInfo>(new UpdateScriptInfo[]{exactScriptInfo});

            List<List<UpdateScriptInfo>>            possibleMatchingScriptSequences;

            possibleMatchingScriptSequences = new List<List<UpdateScriptInfo>>();
            soughtVersions.Add(targetVersion);

            // No exact match was found => look for update scripts that allows us to get the database to a state close enough to
            // the current database version to allow us to apply the found update scripts to get the datatabase into the proper version.
            //
            // EXAMPLE: The database has version 1.2.34.0 and we need it to be 2.1.45.7 (targetVersion). ScriptInfos
            // includes an update method with the source version 1.0.0.0 and target version 1.2.35.0 and another update method with source
            // version 1.2.34.0 and target version 2.1.45.7. In this case we need to apply the methods in order.
            //
            // Another case is that we need version 2.1.45.7 but scriptInfos includes an update method with source version 1.0.0.0 and target version
            // 1.2.35.0 and another update method with source version 1.2.34.0 and target version 2.1.0.0. This function is also required to handle
            // this case.
            //
            // foreach update method that updates to the target version check and see if we can match it with an update method that updates to the
            // current database version.
            foreach(UpdateScriptInfo scriptInfoTargetingTargetVersion in possibleScriptsThatTargetsTargerVersion)
            {
                ICollection<UpdateScriptInfo>       matchingSequence;

                // a source version already sought further up would lead back into the same search
                if(soughtVersions.Contains(scriptInfoTargetingTargetVersion.SourceVersion))
                    continue;

                //  can we find an update script that allows us to apply on the source version of the
                //  update script we are processing ?
                matchingSequence =
                    InternalGetUpdateScripts(
                        databaseVersion,
                        scriptInfoTargetingTargetVersion.SourceVersion,
                        compatibilitySetting,
                        soughtVersions);

                // The found sequence of update scripts do indeed results in ending up with a sourceVersion,
                // which allows us to use the currently checked update script.
                if(matchingSequence != null && matchingSequence.Count > 0)
                {
                    List<UpdateScriptInfo>          fullSequence;

                    fullSequence = new List<UpdateScriptInfo>();
                    fullSequence.AddRange(matchingSequence);
                    fullSequence.Add(scriptInfoTargetingTargetVersion);

                    possibleMatchingScriptSequences.Add(fullSequence);
                }
            }
            soughtVersions.RemoveAt(soughtVersions.Count - 1);

            // Did we succeed in finding a sequence that gets us to the target version ?
            if(possibleMatchingScriptSequences.Count == 0)
                return null;

            List<UpdateScriptInfo>                  shortestPossibleSequence;

            // Find and return the shortest possible sequence.
            shortestPossibleSequence = possibleMatchingScriptSequences[0];

            // Strict less-than keeps the first sequence among those of equal length, which follows
            // the order steps were added.
            foreach(List<UpdateScriptInfo> scriptSequenceList in possibleMatchingScriptSequences)
            {
                if(scriptSequenceList.Count < shortestPossibleSequence.Count)
                    shortestPossibleSequence = scriptSequenceList;
            }

            return shortestPossibleSequence;
        }

        /// <summary>
        /// Without compatibility flags only exact target matches count; major-version compatibility
        /// accepts any target at or above; revision compatibility compares only Major, equal or,
        /// with both flags, greater or equal.
        /// </summary>
        private List<UpdateScriptInfo>
            GetScriptsTargeting(ResourceVersion targetVersion, UpdateCompatibilitySetting compatibilitySetting)
        {
            List<UpdateScriptInfo>     updateScriptInfosList;

            updateScriptInfosList = new List<UpdateScriptInfo>();

            foreach(UpdateScriptInfo scriptInfo in _scriptInfos)
            {
                if(EnumUtil.IsFlagSet(compatibilitySetting, UpdateCompatibilitySetting.UseRevisionBackwardCompatibility))
                {
                    if(EnumUtil.IsFlagSet(compatibilitySetting, UpdateCompatibilitySetting.UseMajorVersionBackwardCompatibility))
                    {
                        if(scriptInfo.TargetVersion.Major >= targetVersion.Major)
                            updateScriptInfosList.Add(scriptInfo);
                    }
                    else
                    {
                        if(scriptInfo.TargetVersion.Major == targetVersion.Major)
                            updateScriptInfosList.Add(scriptInfo);
                    }
                }
                else
                {
                    if(EnumUtil.IsFlagSet(compatibilitySetting, UpdateCompatibilitySetting.UseMajorVersionBackwardCompatibility))
                    {
                        if(scriptInfo.TargetVersion >= targetVersion)
                            updateScriptInfosList.Add(scriptInfo);
                    }
                    else
                    {
                        if(scriptInfo.TargetVersion == targetVersion)
                            updateScriptInfosList.Add(scriptInfo);
                    }
                }
            }

            return updateScriptInfosList;
        }
        #endregion
    }
}

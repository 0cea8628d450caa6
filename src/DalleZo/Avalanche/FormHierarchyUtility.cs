/*
 * Walks up the chain of parent environments from a form's environment, either to count the levels
 * above it or to fetch the forms at a chosen level. Each method starts from GetEnv, so a null
 * form, or one whose environment is not the forms kind, gives -1 levels or an empty form list.
 */
using System;
using DalleZo.Utility;
using DalleZo.Avalanche.PlugIn;
using System.Collections;

namespace DalleZo.Avalanche
{
	/// <summary>
	/// Utility functions for navigating Avalanche Forms which have different parents
	/// </summary>
	public class FormHierarchyUtility
	{
		/// <summary>
		/// Values for levelsUp: Workspace climbs from a form's page to its workspace.
		/// </summary>
		public static class HierarchyLevel
		{
			public const int Workspace = 1;
		}

		/// <summary>
		/// The count starts at -1, so an environment with no parent gives 0 and one parent gives 1;
		/// once the count passes 100 the result is -1.
		/// </summary>
		public static int TotalLevelsUp(AvalancheForm startFrom)
		{
			AvalancheEnvironmentForms env = GetEnv(startFrom);
			int levelsUp = -1;
			while(env != null)
			{
				env = env.ParentEnvironment;
				levelsUp += 1;
				if(levelsUp > 100)
					return -1;
			}
			return levelsUp;
		}
		
		public static AvalancheForm[] GetForms(AvalancheForm startFrom, int levelsUp)
		{
			AvalancheEnvironmentForms env = GetEnv(startFrom);
			// Climbs levelsUp parents and stops early at a null one; a zero or negative levelsUp
			// stays at the form's own environment.
			for(int i=levelsUp; i-->0 && env != null;)
				env = env.ParentEnvironment;
			if(env == null)
				return new AvalancheForm[]{};
			return env.FormSet;
		}

        public static Array GetFormsOfType(AvalancheForm startFrom, int levelsUp, Type t)
        {
            ArrayList al = new ArrayList();
            AvalancheForm[] allForms = GetForms(startFrom, levelsUp);
            foreach (AvalancheForm form in allForms)
            {
                if (form.GetType() == t)
                    al.Add(form);
            }
            return al.ToArray(t);
        }

		static AvalancheEnvironmentForms GetEnv(AvalancheForm f)
		{
			return f == null ? null : (f.AvalancheEnvironment as AvalancheEnvironmentForms);
		}
	}
}

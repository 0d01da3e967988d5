/*
 * Registers a repository for each of sixteen model types. Each one is built from the shared
 * storage and given the name of the table it reads and writes.
 */
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.External.Tools.Inject.Syntax;
using LansaVan.Core.Internal.Domain.Entities.ABTests;
using LansaVan.Core.Internal.Domain.Entries.Analytics;
using LansaVan.Core.Internal.Storages.Entries;

namespace LansaVan.Core.Internal.Storages
{
	internal sealed class RepositoriesInjectModule : InjectModule
	{
		/// <summary>
		/// Singleton scope matters because each repository holds its own cache and loaded flag. Two
		/// instances for one table would each load the rows, then drift apart as either one adds or
		/// removes entries.
		/// </summary>
		public override void Load()
		{
			// The string is the table name the repository passes to every select, insert, update
			// and delete, so it must name an existing table.
			Bind<IRepository<CurrencyAccrualInfoEntry>>()
				.To<IRepository<CurrencyAccrualInfoEntry>>(kernel => kernel.Get<IStorage>().CreateRepository<CurrencyAccrualInfoEntry>("currencyAccrualsInfo"))
				.InSingletonScope();

			Bind<IRepository<CurrencyAccrualEntry>>()
				.To<IRepository<CurrencyAccrualEntry>>(kernel => kernel.Get<IStorage>().CreateRepository<CurrencyAccrualEntry>("currencyAccruals"))
				.InSingletonScope();

			Bind<IRepository<DeviceIdentifiersEntry>>()
				.To<IRepository<DeviceIdentifiersEntry>>(kernel => kernel.Get<IStorage>().CreateRepository<DeviceIdentifiersEntry>("deviceIdentifiers"))
				.InSingletonScope();

			Bind<IRepository<EventEntry>>()
				.To<IRepository<EventEntry>>(kernel => kernel.Get<IStorage>().CreateRepository<EventEntry>("events"))
				.InSingletonScope();

			Bind<IRepository<LevelResourceEntry>>()
				.To<IRepository<LevelResourceEntry>>(kernel => kernel.Get<IStorage>().CreateRepository<LevelResourceEntry>("levelResources"))
				.InSingletonScope();

			Bind<IRepository<PackageEntry>>()
				.To<IRepository<PackageEntry>>(kernel => kernel.Get<IStorage>().CreateRepository<PackageEntry>("packages"))
				.InSingletonScope();

			Bind<IRepository<ProjectEntry>>()
				.To<IRepository<ProjectEntry>>(kernel => kernel.Get<IStorage>().CreateRepository<ProjectEntry>("projects"))
				.InSingletonScope();
			
			Bind<IRepository<SdkToolsEntry>>()
				.To<IRepository<SdkToolsEntry>>(kernel => kernel.Get<IStorage>().CreateRepository<SdkToolsEntry>("sdkTools"))
				.InSingletonScope();

			Bind<IRepository<RealCurrencyPaymentMarkEntry>>()
				.To<IRepository<RealCurrencyPaymentMarkEntry>>(kernel => kernel.Get<IStorage>().CreateRepository<RealCurrencyPaymentMarkEntry>("realCurrencyPaymentMarks"))
				.InSingletonScope();

			Bind<IRepository<TutorialStepMarkEntry>>()
				.To<IRepository<TutorialStepMarkEntry>>(kernel => kernel.Get<IStorage>().CreateRepository<TutorialStepMarkEntry>("tutorialStepMarks"))
				.InSingletonScope();

			// Users and their parameters live in separate tables, each with its own repository and
			// cache, so saving one does not write the other.
			Bind<IRepository<UserEntry>>()
				.To<IRepository<UserEntry>>(kernel => kernel.Get<IStorage>().CreateRepository<UserEntry>("users"))
				.InSingletonScope();

			Bind<IRepository<UserParameterEntry>>()
				.To<IRepository<UserParameterEntry>>(kernel => kernel.Get<IStorage>().CreateRepository<UserParameterEntry>("userParameters"))
				.InSingletonScope();

			Bind<IRepository<UserParametersInfoEntry>>()
				.To<IRepository<UserParametersInfoEntry>>(kernel => kernel.Get<IStorage>().CreateRepository<UserParametersInfoEntry>("userParametersInfo"))
				.InSingletonScope();

			// These entities come from another namespace but still satisfy CreateRepository's
			// constraint of a DbModel subclass with a parameterless constructor.
			Bind<IRepository<ABTestsProjectEntity>>()
				.To<IRepository<ABTestsProjectEntity>>(kernel => kernel.Get<IStorage>().CreateRepository<ABTestsProjectEntity>("abTestProject"))
				.InSingletonScope();

			Bind<IRepository<ABTestsExperimentEntity>>()
				.To<IRepository<ABTestsExperimentEntity>>(kernel => kernel.Get<IStorage>().CreateRepository<ABTestsExperimentEntity>("abTestExperiments"))
				.InSingletonScope();

			// Adding a model type means adding another binding in this pattern, with its own table
			// name.
			Bind<IRepository<ABTestsExperimentStateEntity>>()
				.To<IRepository<ABTestsExperimentStateEntity>>(kernel => kernel.Get<IStorage>().CreateRepository<ABTestsExperimentStateEntity>("abTestExperimentsState"))
				.InSingletonScope();
		}
	}
}

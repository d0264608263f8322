/*
 * Keeps one shared view model per adoption screen type, keyed by Type. Get creates a missing
 * instance on first request, so every screen that asks for a type receives the same object.
 * Dispose drops the whole map, and the next access starts an empty one.
 */
using System;
using System.Collections.Generic;

namespace BriveDor.ViewModels.LoginProcess.AdoptPC
{
    public static class AdoptVMRepository
    {
        /// <summary>
        /// Created lazily by the VmRepository getter, and set back to null by Dispose.
        /// </summary>
        static Dictionary<Type, IAdoptViewModel> _vmRepository = null;
        private static Dictionary<Type, IAdoptViewModel> VmRepository
        {
            get
            {
                if (_vmRepository == null)
                {
                    _vmRepository = new Dictionary<Type, IAdoptViewModel>();
                }
                return _vmRepository;
            }

            set
            {
                _vmRepository = value;
            }
        }
        public static IAdoptViewModel Get(Type type)
        {
            try
            {
                // A first request for a type creates and stores the instance. Later requests
                // return the stored one.
                if (!VmRepository.ContainsKey(type))
                {
                    Add(type);
                }
                return VmRepository[type];
            }
            catch (Exception)
            {

                throw;
            }
        }
        public static void Add(Type type)
        {
            try
            {
                if (!VmRepository.ContainsKey(type))
                {
                    // Activator.CreateInstance needs a public parameterless constructor. The cast
                    // throws if the type does not implement IAdoptViewModel.
                    VmRepository.Add(type, (IAdoptViewModel)Activator.CreateInstance(type));
                }
            }
            catch (Exception)
            {

                throw;
            }
        }
        public static void Add(Type type, IAdoptViewModel viewModel)
        {
            try
            {
                if (!VmRepository.ContainsKey(type))
                {
                    VmRepository.Add(type, viewModel);
                }
                else
                {
                    // Unlike Add(Type), this overload replaces an existing entry.
                    VmRepository[type] = viewModel;
                }
            }
            catch (Exception)
            {

                throw;
            }
        }
        public static void Dispose()
        {
            // After this call, Get builds fresh instances, including a new header view model.
            VmRepository = null;
        }
    }
}

/*
 * Backs an add-or-edit customer dialog. The constructor copies an existing customer's fields into
 * bindable properties, or leaves them blank with IsActive true for a new customer. Save builds a
 * CustomerDto from those properties and calls create or update on the customer service, depending
 * on whether an id was supplied. Success raises RequestClose with true so the hosting dialog can
 * close and report a save, while validation failures stay in the dialog as ErrorMessage. Cancel
 * raises RequestClose with false.
 */
using MiriBex.Application;
using MiriBex.Application.DTOs;
using MiriBex.Application.Interfaces;

namespace MiriBex.Desktop.ViewModels;

public class CustomerEditViewModel : ObservableObject
{
    private readonly ICustomerService _customerService;
    /// <summary>
    /// Null means a new customer; this one field decides IsNew, the title, the code display and
    /// whether Save creates or updates.
    /// </summary>
    private readonly int? _customerId;
    /// <summary>
    /// Has no bindable setter. For an existing customer it is copied back into the saved DTO
    /// unchanged, and for a new one it stays empty.
    /// </summary>
    private string _customerCode = string.Empty;
    private string _name = string.Empty;
    private string _companyName = string.Empty;
    private string _phone = string.Empty;
    private string _email = string.Empty;
    private string _addressLine1 = string.Empty;
    private string _addressLine2 = string.Empty;
    private string _city = string.Empty;
    private string _state = string.Empty;
    private string _postalCode = string.Empty;
    private string _country = string.Empty;
    private string _taxNumber = string.Empty;
    private string _notes = string.Empty;
    private bool _isActive = true;
    private string? _errorMessage;
    private bool _isSaving;

    public event Action<bool>? RequestClose;

    public CustomerEditViewModel(ICustomerService customerService, CustomerDto? existing)
    {
        _customerService = customerService;
        _customerId = existing?.Id;

        if (existing is not null)
        {
            _customerCode = existing.CustomerCode;
            _name = existing.Name;
            _companyName = existing.CompanyName;
            _phone = existing.Phone;
            _email = existing.Email;
            _addressLine1 = existing.AddressLine1;
            _addressLine2 = existing.AddressLine2;
            _city = existing.City;
            _state = existing.State;
            _postalCode = existing.PostalCode;
            _country = existing.Country;
            _taxNumber = existing.TaxNumber;
            _notes = existing.Notes;
            _isActive = existing.IsActive;
        }

        SaveCommand = new RelayCommand(async () => await SaveAsync(), () => !IsSaving);
        CancelCommand = new RelayCommand(() => RequestClose?.Invoke(false));
    }

    public bool IsNew => _customerId is null;

    public string Title => IsNew ? "Add Customer" : "Edit Customer";

    /// <summary>
    /// New customers show a placeholder because no code exists yet; the DTO sent to CreateAsync
    /// carries an empty code.
    /// </summary>
    public string CustomerCodeDisplay => IsNew ? "(auto-generated)" : _customerCode;

    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }

    public string CompanyName
    {
        get => _companyName;
        set => SetProperty(ref _companyName, value);
    }

    public string Phone
    {
        get => _phone;
        set => SetProperty(ref _phone, value);
    }

    public string Email
    {
        get => _email;
        set => SetProperty(ref _email, value);
    }

    public string AddressLine1
    {
        get => _addressLine1;
        set => SetProperty(ref _addressLine1, value);
    }

    public string AddressLine2
    {
        get => _addressLine2;
        set => SetProperty(ref _addressLine2, value);
    }

    public string City
    {
        get => _city;
        set => SetProperty(ref _city, value);
    }

    public string State
    {
        get => _state;
        set => SetProperty(ref _state, value);
    }

    public string PostalCode
    {
        get => _postalCode;
        set => SetProperty(ref _postalCode, value);
    }

    public string Country
    {
        get => _country;
        set => SetProperty(ref _country, value);
    }

    public string TaxNumber
    {
        get => _taxNumber;
        set => SetProperty(ref _taxNumber, value);
    }

    public string Notes
    {
        get => _notes;
        set => SetProperty(ref _notes, value);
    }

    public bool IsActive
    {
        get => _isActive;
        set => SetProperty(ref _isActive, value);
    }

    public string? ErrorMessage
    {
        get => _errorMessage;
        private set => SetProperty(ref _errorMessage, value);
    }

    public bool IsSaving
    {
        get => _isSaving;
        private set => SetProperty(ref _isSaving, value);
    }

    public RelayCommand SaveCommand { get; }

    public RelayCommand CancelCommand { get; }

    private async Task SaveAsync()
    {
        // Clears the previous error before each attempt, so a stale message does not survive a
        // later success or a failure with different errors.
        ErrorMessage = null;
        IsSaving = true;

        try
        {
            // A new customer is sent with Id 0; IsNew, not this Id, chooses the service call
            // below.
            var dto = new CustomerDto
            {
                Id = _customerId ?? 0,
                CustomerCode = _customerCode,
                Name = Name,
                CompanyName = CompanyName,
                Phone = Phone,
                Email = Email,
                AddressLine1 = AddressLine1,
                AddressLine2 = AddressLine2,
                City = City,
                State = State,
                PostalCode = PostalCode,
                Country = Country,
                TaxNumber = TaxNumber,
                Notes = Notes,
                IsActive = IsActive,
            };

            if (IsNew)
            {
                await _customerService.CreateAsync(dto);
            }
            else
            {
                await _customerService.UpdateAsync(dto);
            }

            // Reached only when the service call completes without throwing.
            RequestClose?.Invoke(true);
        }
        catch (ValidationException ex)
        {
            // Only ValidationException is handled, and its error list is joined with spaces, so
            // two errors become one line such as "Name is required. Email is invalid.". Any other
            // exception leaves the method after finally resets IsSaving.
            ErrorMessage = string.Join(" ", ex.Errors);
        }
        finally
        {
            IsSaving = false;
        }
    }
}

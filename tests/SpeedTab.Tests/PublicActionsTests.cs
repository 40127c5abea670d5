/*
 * Calls the plug-in's public endpoints over HTTP as a guest or admin client. It checks the
 * responses and, for enquiries and reviews, the rows they leave behind. Each test builds its own
 * HostFixture and seeds products and tabs through the helpers of ProductPageTests.
 */
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Messages;
using Nop.Data;
using Xunit;

namespace SpeedTab.Tests;

/// <summary>
/// The public actions the product page's script calls: AjaxTab, ContactUsSend, ProductReviews, ProductReviewsAdd
/// </summary>
public class PublicActionsTests
{
    /// <summary>
    /// Builds a URL-encoded body from the pairs in the given order. Repeated keys are kept as
    /// separate fields.
    /// </summary>
    private static FormUrlEncodedContent Form(params (string key, string value)[] fields) =>
        new(fields.Select(f => new KeyValuePair<string, string>(f.key, f.value)));

    [Fact]
    public async Task AjaxTab_gives_the_body_of_a_published_tab_only()
    {
        using var host = new HostFixture();
        var (shown, hidden) = await host.InScopeAsync(async sp =>
            ((await ProductPageTests.AddTabAsync(sp, "Shipping", t => t.CSSStyle = "ship")).Id,
             (await ProductPageTests.AddTabAsync(sp, "Draft", t => t.Published = false)).Id));

        var guest = host.ClientAs("guest");
        // A published tab comes back as its body wrapped in a div with id st_<tab id> and its
        // CSSStyle as the class. An unpublished tab gives an empty body. GetStringAsync throws on
        // a failure status, so that empty answer still arrives with a success status.
        Assert.Equal($"<div id=\"st_{shown}\" class=\"ship\"><p>Shipping body</p></div>", await guest.GetStringAsync($"/SpeedTab/AjaxTab/{shown}"));
        Assert.Equal("", await guest.GetStringAsync($"/SpeedTab/AjaxTab/{hidden}"));
    }

    [Fact]
    public async Task Enquiry_queues_one_email_naming_the_product_and_empty_fields_get_the_validator_messages()
    {
        using var host = new HostFixture();
        var (productId, attributeId) = await host.InScopeAsync(async sp =>
        {
            var attribute = new ContactFormAttribute { Name = "Phone number", IsRequired = true, AttributeControlType = AttributeControlType.TextBox };
            await sp.GetRequiredService<IRepository<ContactFormAttribute>>().InsertAsync(attribute);
            return ((await ProductPageTests.AddProductAsync(sp, "Phone")).Id, attribute.Id);
        });

        var guest = host.ClientAs("guest");
        // All fields are empty. The JSON answer has success false and lists the validator
        // messages, including one built from the required attribute's name.
        var refused = await (await guest.PostAsync("/SpeedTab/ContactUsSend", Form(("productId", $"{productId}"), ("FullName", ""), ("Email", ""), ("Enquiry", "")))).Content.ReadAsStringAsync();
        Assert.Contains("\"success\":false", refused);
        Assert.Contains("Enter email", refused);
        Assert.Contains("Please enter Phone number.", refused);
        // Splitting on a message and skipping the first piece leaves one piece per occurrence.
        // Single therefore means each message appears exactly once, not repeated.
        Assert.Single(refused.Split("Full name is required.").Skip(1));
        Assert.Single(refused.Split("Enter enquiry").Skip(1));

        // The extra field is named speedtab_contact_form_attribute_ followed by the attribute's
        // id, the same name the rendered form uses.
        var sent = await (await guest.PostAsync("/SpeedTab/ContactUsSend", Form(("productId", $"{productId}"), ("FullName", "Ann"), ("Email", "ann@example.com"),
            ("Enquiry", "Is it blue?"), ($"speedtab_contact_form_attribute_{attributeId}", "555-1234")))).Content.ReadAsStringAsync();
        Assert.Contains("\"success\":true", sent);

        await host.InScopeAsync(async sp =>
        {
            // The single accepted enquiry is expected to leave exactly one queued email and one
            // activity log entry. The refused post leaves neither. The subject names the product,
            // and the body carries the attribute value and the enquiry.
            var email = Assert.Single(await sp.GetRequiredService<IRepository<QueuedEmail>>().Table.ToListAsync());
            Assert.Contains("Phone", email.Subject);
            Assert.Contains("555-1234", email.Body);
            Assert.Contains("Is it blue?", email.Body);
            Assert.Single(await sp.GetRequiredService<IRepository<Nop.Core.Domain.Logging.ActivityLog>>().Table.ToListAsync());
        });
    }

    [Fact]
    public async Task Review_from_a_registered_customer_is_saved_with_rating_9_as_default_and_a_guest_or_an_empty_review_is_refused()
    {
        using var host = new HostFixture();
        var productId = await host.InScopeAsync(async sp =>
        {
            // This is the first review type inserted, so it gets the id 1 that the form's
            // ReviewTypeId refers to.
            await sp.GetRequiredService<IRepository<ReviewType>>().InsertAsync(new ReviewType { Name = "Quality" });
            return (await ProductPageTests.AddProductAsync(sp, "Phone")).Id;
        });
        // The form posts rating 9 for the review and 4 for the review-type rating. The same form
        // is reused for the guest and the admin.
        FormUrlEncodedContent Review() => Form(("productId", $"{productId}"), ("AddProductReview.Title", "Great"), ("AddProductReview.ReviewText", "Very good"),
            ("AddProductReview.Rating", "9"), ("AddAdditionalProductReviewList[0].ReviewTypeId", "1"), ("AddAdditionalProductReviewList[0].Rating", "4"));

        // A guest is refused both when posting a review and when loading the reviews tab.
        var refused = await (await host.ClientAs("guest").PostAsync("/SpeedTab/ProductReviewsAdd", Review())).Content.ReadAsStringAsync();
        Assert.Contains("Only registered users can write reviews", refused);
        Assert.Contains("Only registered users can write reviews", await host.ClientAs("guest").GetStringAsync($"/SpeedTab/ProductReviews?productId={productId}"));

        var admin = host.ClientAs("admin");
        // The admin's post with empty title and text gets both required-field messages with
        // success false. It stores nothing, since the single review found below comes from the
        // later post.
        var empty = await (await admin.PostAsync("/SpeedTab/ProductReviewsAdd", Form(("productId", $"{productId}"), ("AddProductReview.Title", ""),
            ("AddProductReview.ReviewText", ""), ("AddProductReview.Rating", "4")))).Content.ReadAsStringAsync();
        Assert.Contains("\"success\":false", empty);
        Assert.Contains("Review title is required.", empty);
        Assert.Contains("Review text is required.", empty);

        Assert.Contains("\"success\":true", await (await admin.PostAsync("/SpeedTab/ProductReviewsAdd", Review())).Content.ReadAsStringAsync());
        Assert.Contains("Very good", await admin.GetStringAsync($"/SpeedTab/ProductReviews?productId={productId}"));

        await host.InScopeAsync(async sp =>
        {
            var review = Assert.Single(await sp.GetRequiredService<IRepository<ProductReview>>().Table.ToListAsync());
            // Worked case: 9 was posted but 5 is stored. The review is approved at once and
            // belongs to customer 1, and the review-type rating of 4 is linked to that review's
            // id.
            Assert.Equal((1, 5, true), (review.CustomerId, review.Rating, review.IsApproved));
            var rating = Assert.Single(await sp.GetRequiredService<IRepository<ProductReviewReviewTypeMapping>>().Table.ToListAsync());
            Assert.Equal((review.Id, 4), (rating.ProductReviewId, rating.Rating));
        });
    }
}
